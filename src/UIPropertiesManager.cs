/*
 * Drives the editor's properties panel for one or more map objects picked together. ShowFirst
 * stores the list and resets the index, ShowNext and ShowPrevious cycle through it, and UpdateInfo
 * rebuilds the panel for SelectedMapObject. It hands out the pooled UIPropertiesField children in
 * order, one per displayed property and two for a tile link. Select-target mode hides the panel
 * while a location is picked and slides a title banner in each frame, and
 * DisableSelectTargetModeAndShow reopens the panel with a fade. The fader state captured in Start
 * is reused for every fade-in.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIPropertiesManager : SingletonMonoBehaviour<UIPropertiesManager>
{
    public GameObject Root;
    public Transform  PropertiesRoot; //contains all possible fields in children

    public TMP_Text    MapObjectTitle;
    public RectTransform SelectTargetModeTitle;

    public GameObject PreviousNextButtonsRoot;

    public MapObjectProperties SelectedMapObject {

        // Indexing throws on an empty list or an out-of-range index, so ShowFirst must have
        // received at least one object before UpdateInfo or any field callback runs.
        get => SelectedMapObjects[SelectedMapObjectIndex];
    }

    [Header("Debug")]
    public float             HiddenPosX = -1300;
    public bool              SelectTargetModeEnabled;
    public List<MapObjectProperties> SelectedMapObjects = new();
    public int SelectedMapObjectIndex;
    public Vector2 TitleHidden = new Vector2(0, 150);
    public Vector2 TitleVisible = new Vector2(0, -25);

    public int FloorIndexOnEnable = -1;
    List<UIScreenFader.StoredUIObject> CachedStoredObjects_Main = new List<UIScreenFader.StoredUIObject>();

    void Start()
    {
        // Captures the panel's object states once, so each later fade-in can restore them through
        // PrepareToFadeIn.
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects_Main);
    }

    void Update()
    {
        SelectTargetModeTitle.gameObject.SetActive(SelectTargetModeEnabled);
        var targetPos = SelectTargetModeEnabled ? TitleVisible : TitleHidden;
        // Moves the banner 7·deltaTime of the remaining distance each frame; at 60 fps that is
        // about 12% per frame, so it eases in instead of snapping.
        SelectTargetModeTitle.anchoredPosition = Vector2.Lerp(SelectTargetModeTitle.anchoredPosition, targetPos, 7f * Time.deltaTime);
    }

    public void EnableSelectTargetMode()
    {
        SelectTargetModeEnabled = true;
        // Records which floor was active when picking began.
        FloorIndexOnEnable = Map.Instance.ActiveMapAreaIndex;
        Hide();
    }

    public void DisableSelectTargetModeAndShow()
    {
        SelectTargetModeEnabled = false;
        UpdateInfo(withAnimation: true);
    }

    public bool IsVisible()
    {
        return Root.activeSelf;
    }

    public void ShowFirst(List<MapObjectProperties> mapObjects)
    {
        SelectedMapObjects     = mapObjects;
        SelectedMapObjectIndex = 0;

        // The previous and next buttons only appear when more than one object is selected.
        PreviousNextButtonsRoot.SetActive(mapObjects.Count > 1);
        UpdateInfo(true);
    }

    public void ShowNext()
    {
        // Wraps forward: with 3 objects, index 2 goes back to 0.
        SelectedMapObjectIndex = (SelectedMapObjectIndex + 1) % SelectedMapObjects.Count;
        UpdateInfo(false);
    }

    public void ShowPrevious()
    {
        // Wraps backward: from index 0 with 3 objects the index becomes 2.
        SelectedMapObjectIndex--;
        if (SelectedMapObjectIndex < 0)
            SelectedMapObjectIndex = SelectedMapObjects.Count - 1;

        UpdateInfo(false);
    }

    void UpdateInfo(bool withAnimation = true)
    {
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);

        // Strips the "(Clone)" suffix Unity adds to instantiated objects; for the second of three
        // objects the title gets "(2/3)" appended.
        MapObjectTitle.text   = SelectedMapObject.gameObject.name.Replace("(Clone)", "");
        if (SelectedMapObjects.Count > 1)
            MapObjectTitle.text += $"({SelectedMapObjectIndex + 1}/{SelectedMapObjects.Count})";

        // Each Dequeue takes the next unused row in child order, so PropertiesRoot needs at least
        // as many children as the object's properties use, or Dequeue throws on an empty queue.
        Queue<UIPropertiesField> fieldsRoot = new Queue<UIPropertiesField>();

        for (int i = 0; i < PropertiesRoot.childCount; i++)
        {
            // Every row is hidden first; rows not reused for this object stay hidden, and reused
            // rows turn themselves back on in ActivateSelfAndResetFields.
            PropertiesRoot.GetChild(i).gameObject.SetActive(false);
            fieldsRoot.Enqueue(PropertiesRoot.GetChild(i).GetComponent<UIPropertiesField>());
        }

        for (int i = 0; i < SelectedMapObject.MyDisplayProperties.Length; i++)
        {
            var property = SelectedMapObject.MyDisplayProperties[i];
            switch (property)
            {
                case MapData.StoredPropertyId.IsStuck_Bool:
                    fieldsRoot.Dequeue().Activate_Toggle(SelectedMapObject, "Is Stuck", MapData.StoredPropertyId.IsStuck_Bool);
                    break;

                case MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool:
                    fieldsRoot.Dequeue().Activate_Toggle(SelectedMapObject, "Is Victory Objective", MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool);
                    break;

                case MapData.StoredPropertyId.TileLink0_Position:
                    // A tile link takes two consecutive rows: the select-location button, then the
                    // text showing the current target.
                    fieldsRoot.Dequeue().Activate_SelectLocationButton();
                    fieldsRoot.Dequeue().Activate_SelectedLocationText(SelectedMapObject);
                    break;

                case MapData.StoredPropertyId.ChestState_Byte:
                    fieldsRoot.Dequeue().Activate_EnumDropdown<Chest.State>(SelectedMapObject, MapData.StoredPropertyId.ChestState_Byte);
                    break;

                case MapData.StoredPropertyId.ExitTileState_Byte:
                    fieldsRoot.Dequeue().Activate_EnumDropdown<ExitTile.State>(SelectedMapObject, MapData.StoredPropertyId.ExitTileState_Byte);
                    break;

                case MapData.StoredPropertyId.PrisonerType_Byte:
                    fieldsRoot.Dequeue().Activate_EnumDropdown<CageWithPrisoner.PrisonerType>(SelectedMapObject, MapData.StoredPropertyId.PrisonerType_Byte);
                    break;
                case MapData.StoredPropertyId.TombState_Byte:
                    fieldsRoot.Dequeue().Activate_EnumDropdown<Tomb.State>(SelectedMapObject, MapData.StoredPropertyId.TombState_Byte);
                    break;
                case MapData.StoredPropertyId.SpecialItem_Byte:
                    fieldsRoot.Dequeue().Activate_EnumDropdown<ChestSpecialItems.SpecialLootId>(SelectedMapObject, MapData.StoredPropertyId.SpecialItem_Byte);
                    break;
                case MapData.StoredPropertyId.ExtraHealth_Byte:
                    fieldsRoot.Dequeue().Activate_InputFieldIntegers(SelectedMapObject, "Extra Health:", MapData.StoredPropertyId.ExtraHealth_Byte);
                    break;
                case MapData.StoredPropertyId.SpawnerEnemyTypeToSpawn_Byte:
                    fieldsRoot.Dequeue().Activate_EnumDropdown<SpawnEnemiesPower.EnemyTypeToSpawn>(SelectedMapObject, MapData.StoredPropertyId.SpawnerEnemyTypeToSpawn_Byte);
                    break;
            }
        }

        // ShowNext and ShowPrevious pass false so contents swap in place without replaying the
        // fade; ShowFirst and DisableSelectTargetModeAndShow pass true.
        if (withAnimation)
        {
            Root.SetActive(true);
            AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
            Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects_Main);
            Root.GetComponent<UIScreenFader>().FadeIn(fadeBackground: true);
        }
    }

    public void Hide()
    {
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
        Root.GetComponent<UIScreenFader>().FadeOut(fadeBackground: true);
        // Clears UI focus so no control on the hidden panel keeps receiving keyboard or gamepad
        // input.
        EventSystem.current.SetSelectedGameObject(null);
    }
}
