using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Takes care about the loading of level creator data.
/// </summary>
public class Creator : SingletonMonoBehaviour<Creator>
{
    /// <summary>
    /// The max amount of areas that the creator supports.
    /// Changing this value would not be sufficient as other systems are also assuming this number.
    /// </summary>
    public const int MaxAreas = 9;

    /// <summary>
    /// Gets a value indicating whether a save is required - The value is cleared when the saving is executed.
    /// </summary>
    public bool IsAutoSaveRequired { get; private set; }

    /// <summary>
    /// The auto save timer (in seconds)
    /// </summary>
    public float AutosaveTimeFrequenceSeconds = 5f;

    /// <summary>
    /// The save timer - internal accumulator
    /// </summary>
    private float SaveTimer;

    /// <summary>
    /// A reference to the transform of this creator camera root.
    /// </summary>
    public Transform CreatorCameraTransform;

    public MapData.CreatorHeroSpawnSetupData[] HeroesSpawnData;

    public bool LoadRoutineIsFinished = false;

    protected override void Awake()
    {
        base.Awake();

        // A fresh seed is drawn each session; the int overload of Random.Range excludes its upper
        // bound, so the seed falls in 0 to Int32.MaxValue - 2.
        RNG.Initialize(UnityEngine.Random.Range(0, System.Int32.MaxValue - 1));

        // Update the Discord Status "Creating Adventures"
        SingletonMonoBehaviour<RichPresenceManager>.Instance.SetPresence(PresenceId.Creator);

        
    }

    IEnumerator Start()
    {
        // Set the current scene active so new objects are instantiated in the proper scene.
        SceneManager.SetActiveScene(this.gameObject.scene);

        // Set the current scene active so new objects are instantiated in the proper scene.
        SceneManager.SetActiveScene(this.gameObject.scene);

        // LoadRoutine is started, not awaited, and yields a frame before loading, so the culling
        // mask and board slots are set up before any map data is applied.
        StartCoroutine(LoadRoutine());
        SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.cullingMask = (int)SingletonMonoBehaviour<WorldCameraManager>.Instance.CullingMaskCreator;
        
        BuildSlots();
        yield return null;

        // Set the default values for the creator camera.
        SingletonMonoBehaviour<CameraManagement>.Instance.SetNewDefaults(CreatorCameraTransform);
        SingletonMonoBehaviour<CameraManagement>.Instance.PlayZoomInAnimation();
    }


    private IEnumerator LoadRoutine()
    {
        yield return null;

        // If a world exists, load it.
        if (PlayerProfile.DoesWorldExist(PlayerProfile.ActiveLevelCreatorName))
        {
            // Load active world
            PlayerProfile.ActiveLevelBytes = AbstractStorage.FileToByteArray(PlayerProfile.GetWorldFile(PlayerProfile.ActiveLevelCreatorName));
            // This MapData instance is not kept; only the raw bytes stay on PlayerProfile.
            var save = new MapData();
            save.Load(PlayerProfile.ActiveLevelBytes);
        }
        // Setup the map with initial configuration
        // Select tileset 0 (default) otherwise, this is useless step...
        else
        {
            SingletonMonoBehaviour<Map>.Instance.AddMapArea();
            SingletonMonoBehaviour<TilesetManager>.Instance.SetTileset(0);
            InitializeHeroSpawn();
        }

        // Making sure we have N areas, this prevent incomplete save configurations
        for (int i = SingletonMonoBehaviour<Map>.Instance.transform.childCount; i < Creator.MaxAreas; i++)
        {
            // Tops up from the current child count to MaxAreas, e.g. a new map with 1 area gets 8
            // more, while a save that already has 9 gets none.
            SingletonMonoBehaviour<Map>.Instance.AddMapArea();
        }

        // The map is built only after all areas exist, and area 0 is shown first.
        SingletonMonoBehaviour<Map>.Instance.Build();
        SingletonMonoBehaviour<Map>.Instance.ActivateMapArea(0);

        SingletonMonoBehaviour<CreatorGridHelper>.Instance.Build();

        yield return null;

        // Set one frame after the map and grid helper are built, so code polling it sees a
        // complete map.
        LoadRoutineIsFinished = true;
    }


    public void InitializeHeroSpawn()
    {
        // Always three heroes, indexed 0 to 2; the Set methods index this array, so it must be
        // allocated before they run.
        this.HeroesSpawnData = new MapData.CreatorHeroSpawnSetupData[3];
        for (int i = 0; i < 3; i++)
        {
            this.HeroesSpawnData[i] = new MapData.CreatorHeroSpawnSetupData();
        }

        for (int heroIndex = 0; heroIndex < 3; heroIndex++)
        {
            // Defaults for a new map are no hero, one healing potion, and empty equipment and
            // runes.
            this.SetHero(heroIndex, 0);
            this.SetPotion(heroIndex, new int[] { PrefabLibrary.GetIndexOfAsset(PrefabLibrary.HealingPotionId, SingletonMonoBehaviour<PrefabLibrary>.Instance.Potions) });
            this.SetEquipment(heroIndex, null);
            this.SetRunes(heroIndex, null);
        }

        Debug.Log(this.HeroesSpawnData[0].HeroId);
    }


    /// <summary>
    /// 0 means no hero; any other value n picks AllAvailablePlayerCharacters[n - 1], e.g. 2 selects
    /// element 1.
    /// </summary>
    public void SetHero(int heroIndex, int oneBasedValue)
    {
        if (oneBasedValue == 0)
        {
            this.HeroesSpawnData[heroIndex].HeroId = AssetId.Nill;
            return;
        }

        // -1 + 1 = 0, since 0 is reserved for no hero - Values from UI are 1 - BASED ARRAYS.
        this.HeroesSpawnData[heroIndex].HeroId = SingletonMonoBehaviour<PrefabLibrary>.Instance.AllAvailablePlayerCharacters[oneBasedValue - 1].GetComponent<GlobalAssetId>().Id;
    }


    /// <summary>
    /// Values are indexes into PrefabLibrary.Potions. Null or empty replaces the list with an empty
    /// one; otherwise ids are appended to the existing list, which is not cleared first.
    /// </summary>
    public void SetPotion(int heroIndex, int[] values)
    {
        // No value provided
        if (values == null || values.Length == 0)
        {
            this.HeroesSpawnData[heroIndex].PotionIds = new List<AssetId>();
            return;
        }

        foreach (var value in values)
        {
            this.HeroesSpawnData[heroIndex].PotionIds.Add(SingletonMonoBehaviour<PrefabLibrary>.Instance.Potions[value].GetComponent<GlobalAssetId>().Id);
        }
    }


    /// <summary>
    /// Same rule as SetPotion with indexes into PrefabLibrary.Equipment: null or empty resets,
    /// anything else appends.
    /// </summary>
    public void SetEquipment(int heroIndex, int[] values)
    {
        // No value provided
        if (values == null || values.Length == 0)
        {
            this.HeroesSpawnData[heroIndex].EquipmentIds = new List<AssetId>();
            return;
        }

        foreach (var value in values)
        {
            this.HeroesSpawnData[heroIndex].EquipmentIds.Add(SingletonMonoBehaviour<PrefabLibrary>.Instance.Equipment[value].GetComponent<GlobalAssetId>().Id);
        }
    }

    /// <summary>
    /// Writes through the singleton Instance rather than this, so it acts on this object's data
    /// only while it is the singleton.
    /// </summary>
    public void SetRunes(int heroIndex, int[] values)
    {
        // Cache reference to hero spawn data
        var heroSpawnData = SingletonMonoBehaviour<Creator>.Instance.HeroesSpawnData;

        // No value provided
        if (values == null || values.Length == 0)
        {
            heroSpawnData[heroIndex].RuneIds = new List<AssetId>();
            return;
        }

        foreach (var value in values)
        {
            heroSpawnData[heroIndex].RuneIds.Add(SingletonMonoBehaviour<PrefabLibrary>.Instance.Runes[value].GetComponent<GlobalAssetId>().Id);
        }
    }


    private void Update()
    {
        // Handle auto save
        if (IsAutoSaveRequired)
        {
            // Time only accumulates while a save is pending, and further changes do not restart
            // it; with the 5 s default, a first change at 60 fps saves about 300 frames later.
            SaveTimer += Time.deltaTime;
            if (SaveTimer >= AutosaveTimeFrequenceSeconds)
            {
                SaveNow();
                SaveTimer = 0;
            }
        }
    }

    /// <summary>
    /// Marks the save as changed - if needed.
    /// </summary>
    public void MarkSaveAsChanged()
    {
        IsAutoSaveRequired = true;
        Debug.Log("Save Requested");
    }

    /// <summary>
    /// Saves all creator configuration right now.
    /// </summary>
    public void SaveNow()
    {
        // SaveTimer is reset only in Update, so a direct call leaves any accumulated time for the
        // next pending save.
        IsAutoSaveRequired = false;
        var save = new MapData();
        // ActiveLevelBytes keeps the last saved bytes, and the thumbnail is stored under the same
        // world name.
        PlayerProfile.ActiveLevelBytes = save.Save(PlayerProfile.ActiveLevelCreatorName);

        // Save world thumbnail
        SingletonMonoBehaviour<ScreenshotCamera>.Instance.TakeScreenshotWithNoSound(PlayerProfile.ActiveLevelCreatorName);

        Debug.Log("Save executed: " + PlayerProfile.ActiveLevelCreatorName);
    }

    /// <summary>
    /// Spawns one slot per board cell, BoardSize.x * BoardSize.y in total, each holding its grid
    /// coordinates, which CreatorCursor reads back from raycasts.
    /// </summary>
    public void BuildSlots()
    {
        for (int x = 0; x < Map.BoardSize.x; x++)
        {
            for (int y = 0; y < Map.BoardSize.y; y++)
            {
                Vector3 spawnPosition = Queries.GetRenderCoordinatesFromGridCell(x, y);

                var instance = UnityEngine.Object.Instantiate(SingletonMonoBehaviour<PrefabLibrary>.Instance.MapObjectSlotOnBoard, spawnPosition, Quaternion.identity, this.transform);
                var newInstanceComponent = instance.GetComponent<MapObjectSlotOnBoard>();
                newInstanceComponent.X = x;
                newInstanceComponent.Y = y;
            }
        }
    }

}
