/*
 * Runs the hero camp scene by spawning a display copy of every available player character, hidden
 * at first, then showing the ones the active profile has unlocked. Returning and newly unlocked
 * heroes drop in with an animation, and new ones also queue an unlock speech line. The party is
 * held in the static SelectedStartingHeroes array, which survives scene loads. Awake moves any
 * earlier selection into HeroesReturningFromQuest and empties the slots so returning heroes can be
 * recognised. Start sequences the camera, hero drops, overhead icons and an optional celebration,
 * then sets HasFinishLoading. After that, Update enters the game once all three slots are filled.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using EPOOutline;
using NaughtyAttributes;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HeroCamp : SingletonMonoBehaviour<HeroCamp>
{
    /// <summary>
    /// One instance per entry of PrefabLibrary.AllAvailablePlayerCharacters, in the same order, so
    /// entry i stands at DefaultPositions[i]; heroes the profile has not unlocked stay inactive.
    /// </summary>
    public List<GameObject> SpawnedHeroes = new List<GameObject>();
    /// <summary>
    /// Filled in Awake from the party that was selected before this scene loaded.
    /// </summary>
    public List<PlayerProfile.UnlockedCharacterData> HeroesReturningFromQuest = new List<PlayerProfile.UnlockedCharacterData>();

    /// <summary>
    /// Static, so it outlives the scene; null means an empty slot, and slot i maps to
    /// SelectHeroPositions[i]. A party is complete when all three are non-null.
    /// </summary>
    public static StartingHeroData[] SelectedStartingHeroes = new StartingHeroData[3];

    public class StartingHeroData
    {
        public PlayerProfile.UnlockedCharacterData HeroData;
        public CSteamID PlayerId;
        /// <summary>
        /// Camp position before the hero was moved to its slot; RemoveSelectedHero puts the hero
        /// back here.
        /// </summary>
        public Vector3 SavedPosition;
    }

    /// <summary>
    /// Needs at least as many entries as AllAvailablePlayerCharacters, since both are read with the
    /// same index.
    /// </summary>
    public Transform[] DefaultPositions;
    /// <summary>
    /// Needs one entry per party slot, indexed by slot number.
    /// </summary>
    public Transform[] SelectHeroPositions;
    public TextAsset TestLevelData;
    public Transform HeroCampCameraTransform;

    [Header("Celebration Animation Settings")]
    public ParticleSystem CelebrationBurst;
    /// <summary>
    /// x is the minimum and y the maximum of the random pause, in seconds, between heroes in a
    /// celebration round.
    /// </summary>
    public Vector2 DelayBetweenCharacters;
    /// <summary>
    /// Number of celebration rounds; zero skips the celebration loop entirely.
    /// </summary>
    public int GroupRepetitions;

    [Header("Debug")]
    public bool HasFinishLoading;
    /// <summary>
    /// Read and reset in one step by IsReturningVictoriousFromFinalQuest, so a victory is
    /// celebrated only once.
    /// </summary>
    public static bool IsVictoriousFromGulak = false;

    protected override void Awake()
    {
        base.Awake();

        // The integer Range excludes its upper bound, so the seed falls in 0 to 2147483645.
        RNG.Initialize(UnityEngine.Random.Range(0, 2147483646));

        //Clear all previously selected heroes
        for (int i = 0; i < SelectedStartingHeroes.Length; i++)
        {
            if (SelectedStartingHeroes[i] != null)
            {
                // Heroes taken on the last quest are recorded here before the slots are cleared,
                // so they get the drop-in animation again.
                HeroesReturningFromQuest.Add(SelectedStartingHeroes[i].HeroData);
            }
            SelectedStartingHeroes[i] = null;
        }

        RichPresenceManager.Instance.SetPresence(PresenceId.HeroCamp, null);
    }

    private IEnumerator Start()
    {
        // Unity places newly instantiated parentless objects, such as the overhead icons, in the
        // active scene.
        SceneManager.SetActiveScene(gameObject.scene);
        AudioSoundtrack.Instance.PlayMenuHeroCamp();
        SpawnHeroesAndSetupInteractables();

        //Bring in heroes new heroes that have just been unlocked
        List<GameObject> heroesToAnimate = new List<GameObject>();
        List<GameObject> heroesToDisplayMessage = new List<GameObject>();
        // Must run after spawning because it walks SpawnedHeroes. It activates unlocked heroes
        // that need no animation at once and leaves animated ones inactive for the drop-in.
        FindReturningAndNewlyUnlockedHeroes(heroesToAnimate, heroesToDisplayMessage);
        yield return null;
        yield return null;
        yield return null;
        CameraManagement.Instance.SetNewDefaults(HeroCampCameraTransform);
        CameraManagement.Instance.PlayZoomInAnimation();

        //Delay pop-up animation until near the end of hero camp zoom
        if (!GameBoot.Instance.IsVideoBuild)
        {
            // For example, a ZoomInLength of 2 s starts the hero drops after 1.5 s; video builds
            // skip this wait.
            yield return new WaitForSeconds(CameraManagement.Instance.ZoomInLength * 0.75f);
        }

        yield return AnimateReturningAndNewlyUnlockedHeroes(heroesToAnimate, heroesToDisplayMessage);
        // Not awaited, so the icon pop-in runs alongside the celebration.
        StartCoroutine(AnimateOverheadIcons());

        if (IsReturningVictoriousFromFinalQuest())
        {
            yield return AnimateCelebration();
        }

        // Update checks this flag, so a full party chosen during the intro only enters the game
        // once loading has finished.
        HasFinishLoading = true;

        if (SteamLobby.Instance.IsInLobby())
        {
            UISteamLobby.Instance.ManualRefreshData();
        }
    }

    bool IsReturningVictoriousFromFinalQuest()
    {
        // Video builds always celebrate and leave the flag untouched.
        if (GameBoot.Instance.IsVideoBuild) return true;

        var result = IsVictoriousFromGulak;
        IsVictoriousFromGulak = false;
        return result;
    }

    [Button]
    void Debug_Celebration()
    {
        StartCoroutine(AnimateCelebration());
    }

    private IEnumerator AnimateOverheadIcons()
    {
        if (GameBoot.Instance.IsVideoBuild) yield break;

        List<GameObject> regularIcons = new List<GameObject>();
        List<GameObject> negativeIcons = new List<GameObject>();

        for (int i = 0; i < SpawnedHeroes.Count; i++)
        {
            GameObject heroInstance = SpawnedHeroes[i];
            // The includeInactive flag finds the icon even while it is hidden; every spawned hero
            // gets one in SpawnHeroesAndSetupInteractables.
            GameObject overheadIcon = heroInstance.GetComponentInChildren<HeroCampOverheadIcon>(true).gameObject;

            // Only visible heroes get icons; hidden ones are skipped.
            if (heroInstance.activeSelf)
            {
                var heroData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(heroInstance.GetComponentInChildren<GlobalAssetId>().Id);

                overheadIcon.GetComponent<HeroCampOverheadIcon>().HeroData = heroData;
                // A hero with both a well-rested factor and a death penalty lands in both lists,
                // so its icon appears twice in allIcons and animates twice.
                if (heroData.WellRestedFactor != 0)
                {
                    regularIcons.Add(overheadIcon);
                }
                if (heroData.HasDeathPenalty)
                {
                    negativeIcons.Add(overheadIcon);
                }
            }
        }

        var allIcons = new List<GameObject>();
        allIcons.AddRange(regularIcons);
        allIcons.AddRange(negativeIcons);


        // All chosen icons are hidden first so each can pop in on its own turn; icons in neither
        // list keep their current state.
        foreach (var iconObj in allIcons)
        {
            iconObj.SetActive(false);
        }

        foreach (var iconObj in allIcons)
        {
            iconObj.SetActive(true);
            // From sets the start 1.5 units above the current local Y, so the icon falls back into
            // place over 0.3 s; a new icon starts every 0.12 s.
            iconObj.transform.DOLocalMoveY(iconObj.transform.localPosition.y, 0.3f).From(iconObj.transform.localPosition.y + 1.5f).SetEase(Ease.OutCubic);
            yield return new WaitForSeconds(0.12f);
        }

    }

    private IEnumerator AnimateCelebration()
    {
        // Working copy that shrinks as heroes act, so each hero casts once per round in random
        // order.
        List<GameObject> allHeroes = new List<GameObject>();
        allHeroes.AddRange(SpawnedHeroes);

        var victoryPhrases = new List<string>
        {
            "CharacterSpeech.Victory1",
            "CharacterSpeech.Victory2",
            "CharacterSpeech.Victory3",
            "CharacterSpeech.Victory4",
        };

        //Celebration Anim
        for (int i = 0; i < GroupRepetitions; i++)
        {
            if (!GameBoot.Instance.IsVideoBuild)
            {
                CelebrationBurst.Play();
            }

            float lastAnimLength = 0f;
            // The loop ends only when allHeroes is empty. With 5 heroes, the index stays at 0
            // while the count drops 5, 4, 3, 2, 1, 0, because every pass removes one hero and
            // steps the index back.
            for (int creatureIndex = 0; creatureIndex < allHeroes.Count; creatureIndex++)
            {
                GameObject randomHero = allHeroes.RandomElement();

                // True only on the first pick of a round, while the list is still full. Each shown
                // phrase is removed, so at most four rounds show a message and no phrase repeats.
                if (allHeroes.Count == SpawnedHeroes.Count && victoryPhrases.Count > 0)
                {
                    //Victory announcement message (only play once)
                    if (!GameBoot.Instance.IsVideoBuild)
                    {
                        string phrase = victoryPhrases.RandomElement();
                        MessageData randomVictoryData = new(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(phrase), randomHero.transform);
                        MessageSystem.Instance.AddMessageToQueue(randomVictoryData);
                        victoryPhrases.Remove(phrase);
                    }
                }

                // Hidden heroes play no animation but still take up a delay slot.
                if (randomHero.activeSelf) randomHero.GetComponentInChildren<SpineAnimation>().PlayCastSpell();
                float delayBetweenCharacters = UnityEngine.Random.Range(DelayBetweenCharacters.x, DelayBetweenCharacters.y);
                yield return new WaitForSeconds(delayBetweenCharacters);

                allHeroes.Remove(randomHero);
                creatureIndex--;
                lastAnimLength = delayBetweenCharacters;
            }

            // Each round ends with an extra pause equal to the last random delay plus 0.1 s.
            yield return new WaitForSeconds(lastAnimLength + 0.1f);
            // allHeroes is empty here, so this gives a fresh full copy for the next round.
            allHeroes.AddRange(SpawnedHeroes);
        }

    }

    /// <summary>
    /// Drops heroes one at a time, 0.3 s apart. A hero also found in heroesToDisplayMessage queues
    /// an unlock line chosen by its asset id and adds 0.2 s.
    /// </summary>
    private IEnumerator AnimateReturningAndNewlyUnlockedHeroes(List<GameObject> heroesToAnimate, List<GameObject> heroesToDisplayMessage)
    {
        for (int i = 0; i < heroesToAnimate.Count; i++)
        {
            GameObject hero = heroesToAnimate[i];
            hero.SetActive(true);
            hero.GetComponent<CreatureAnimations>().SpawnFall();
            yield return new WaitForSeconds(0.3f);

            if (heroesToDisplayMessage.Contains(hero))
            {
                AssetId id = hero.GetComponentInChildren<GlobalAssetId>().Id;
                // Ids are compared on their Id field; a newly unlocked hero matching none of these
                // queues no line but still waits 0.2 s.
                if (id.Id == PrefabLibrary.ArcherId.Id)
                {
                    MessageData messageToShow = new(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.UnlockHero.Archer"), hero.transform);
                    MessageSystem.Instance.AddMessageToQueue(messageToShow);
                }
                else if (id.Id == PrefabLibrary.FireMageId.Id)
                {
                    MessageData messageToShow = new(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.UnlockHero.Firemage"), hero.transform);
                    MessageSystem.Instance.AddMessageToQueue(messageToShow);
                }
                else if (id.Id == PrefabLibrary.LancerId.Id)
                {
                    MessageData messageToShow = new(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.UnlockHero.Lancer"), hero.transform);
                    MessageSystem.Instance.AddMessageToQueue(messageToShow);
                }
                else if (id.Id == PrefabLibrary.KnightId.Id)
                {
                    MessageData messageToShow = new(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.UnlockHero.Knight"), hero.transform);
                    MessageSystem.Instance.AddMessageToQueue(messageToShow);
                }
                else if (id.Id == PrefabLibrary.SavagerId.Id)
                {
                    MessageData messageToShow = new(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.UnlockHero.Savager"), hero.transform);
                    MessageSystem.Instance.AddMessageToQueue(messageToShow);
                }


                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    private void SpawnHeroesAndSetupInteractables()
    {
        for (int i = 0; i < PrefabLibrary.Instance.AllAvailablePlayerCharacters.Length; i++)
        {
            GameObject desiredCreature = PrefabLibrary.Instance.AllAvailablePlayerCharacters[i];
            GameObject fakeCreature = SpawnFakeCreature(desiredCreature, DefaultPositions[i].position);
            SpawnedHeroes.Add(fakeCreature);
            // Every copy starts hidden, and FindReturningAndNewlyUnlockedHeroes decides which to
            // show.
            fakeCreature.SetActive(false);

            //Setup HeroCampInteractables
            if (GameBoot.Instance.IsGamepadVersion())
            {
                // Gamepad interactables are added and registered only on gamepad builds.
                GamepadInteractable interactable = fakeCreature.AddComponent<GamepadInteractable>();
                HeroCampGamepadInput.Instance.Interactables.Add(interactable);
            }

            //Spawn Icons
            GameObject obj = Instantiate(PrefabLibrary.Instance.Herocamp_OverheadIcon);
            // Parenting under SkinVisualsRoot makes the icon follow the hero's visuals; it is
            // placed at the overhead icon root.
            obj.transform.SetParent(fakeCreature.GetComponent<CreaturePresentation>().SkinVisualsRoot.transform);
            obj.transform.position = fakeCreature.GetComponent<OverheadIconManager>().Root.transform.position;
        }
    }

    private void FindReturningAndNewlyUnlockedHeroes(List<GameObject> heroesToAnimate, List<GameObject> heroesToDisplayMessage)
    {
        //Bring in heroes new heroes that have just been unlocked
        foreach (GameObject hero in SpawnedHeroes)
        {
            CreatureClothes heroClothes = hero.GetComponentInChildren<CreatureClothes>(true);
            // Heroes with no unlocked data in the active profile are skipped and stay hidden.
            var heroData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(heroClothes.GetComponent<GlobalAssetId>().Id);

            if (heroData != null)
            {
                bool isReturning = false;
                foreach (var returningHeroData in HeroesReturningFromQuest)
                {
                    if (returningHeroData.Asset_Id.Id == heroData.Asset_Id.Id)
                    {
                        isReturning = true;
                        break;
                    }
                }

                // A returning hero is animated but shows no unlock message.
                if (isReturning)
                {
                    //Hero is returning from quest
                    heroesToAnimate.Add(hero);
                }
                else
                {
                    // Setting this flag on the profile data limits the unlock drop and message to
                    // the first visit after unlocking.
                    if (heroData.HasPlayedOnceSpawnAnimationOnUnlock)
                    {
                        hero.SetActive(true);
                    }
                    else
                    {
                        //Hero was just unlocked
                        heroesToAnimate.Add(hero);
                        heroesToDisplayMessage.Add(hero);
                        heroData.HasPlayedOnceSpawnAnimationOnUnlock = true;
                    }
                }
            }
        }

    }

    void Update()
    {
        int currentPartySize = GetSelectedHeroCount();

        // Polled every frame; only a full party of three after loading starts the transition.
        if (HasFinishLoading && currentPartySize == 3)
        {
            // Without level bytes the full party waits here until they are set.
            if (PlayerProfile.ActiveLevelBytes != null)
            {
                //Prevent multiple taps or spam clicks
                HeroCampKeyboardMouseInput.Instance.enabled = false;
                // Disabling both this component and mouse/keyboard input stops Update from
                // starting DelayEnterGame again on later frames.
                enabled = false;
                // SceneLoader owns the coroutine, so its lifetime follows that object rather than
                // this one while the game load begins.
                SceneLoader.Instance.StartCoroutine(DelayEnterGame());
            }
        }
    }

    public int GetSelectedHeroCount()
    {
        int cnt = 0;
        for (int i = 0; i < SelectedStartingHeroes.Length; i++)
        {
            if (SelectedStartingHeroes[i] != null) cnt++;
        }

        return cnt;
    }

    private IEnumerator DelayEnterGame()
    {
        yield return new WaitForSeconds(0.6f);
        CameraManagement.Instance.PlayZoomOutAnimation();
        yield return null;
        // Marks the profile as changed so the cleared flag is saved.
        PlayerProfile.Instance.ActiveProfile.HasNeverPlayedAQuestFromElder = false;
        PlayerProfile.Instance.MarkAsChanged();
        if (UIElderScreen.Instance.IsSteamWorld)
        {
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.Steamworld;
        }
        else
        {
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.HeroCamp;
        }
        SceneLoader.Instance.LoadGameFromHeroCamp();
        // Queued messages are stopped at 85% of the loading fade-in.
        yield return new WaitForSeconds(LoadingManager.Instance.FadeInLength * 0.85f);
        MessageSystem.Instance.StopAllMessages();
    }

    /// <summary>
    /// Linear search where the last match wins; returns null when no spawned hero has the id, so
    /// callers that use the result directly need an id from PrefabLibrary.
    /// </summary>
    public GameObject GetHeroWithId(AssetId id)
    {
        GameObject obj = null;
        for (int i = 0; i < SpawnedHeroes.Count; i++)
        {
            if (SpawnedHeroes[i].GetComponentInChildren<GlobalAssetId>(true).Id == id)
            {
                obj = SpawnedHeroes[i];
            }
        }

        return obj;
    }

    /// <summary>
    /// Uses preferSlot, or else the first empty slot. If there is no preferred slot and all three
    /// are full, nothing is placed and preferSlot.Value throws InvalidOperationException.
    /// </summary>
    public int AddHeroToStartingParty(PlayerProfile.UnlockedCharacterData heroData, int? preferSlot)
    {
        GameObject obj = GetHeroWithId(heroData.Asset_Id);
        if (!obj.activeSelf) obj.SetActive(true);

        if (preferSlot == null)
        {
            //Fill in the first open slot
            for (int i = 0; i < SelectedStartingHeroes.Length; i++)
            {
                if (SelectedStartingHeroes[i] == null)
                {
                    preferSlot = i;
                    break;
                }
            }
        }

        if (preferSlot != null)
        {
            // Overwrites whatever held the slot; PlayerId keeps its default value.
            SelectedStartingHeroes[(int)preferSlot] = new StartingHeroData();
            // Saved before the move so RemoveSelectedHero can restore the camp position.
            SelectedStartingHeroes[(int)preferSlot].SavedPosition = obj.transform.position;
            obj.transform.position = SelectHeroPositions[(int)preferSlot].transform.position;
            SelectedStartingHeroes[(int)preferSlot].HeroData = heroData;

            WizardVoice.Instance.Play(obj.GetComponentInChildren<CreatureClothes>().AnouncementNameVO, true);
            obj.GetComponent<CreatureAnimations>().SpawnFall();
            obj.GetComponentInChildren<HeroCampOverheadIcon>(true).HeroData = heroData;
        }

        return preferSlot.Value;
    }

    public GameObject SpawnFakeCreature(GameObject creature, Vector3 pos)
    {
        // The template is parented under the camp, and the character prefab is instantiated inside
        // its SkinVisualsRoot.
        GameObject instance = Instantiate(PrefabLibrary.Instance.CreatureTemplate, pos, Quaternion.identity, transform);
        MapObject mapObject = instance.GetComponent<MapObject>();
        GameObject heroObject = Instantiate(creature, instance.GetComponent<CreaturePresentation>().SkinVisualsRoot.transform);

        instance.GetComponentInChildren<CreatureClothes>().SetupHealth();
        instance.GetComponentInChildren<CreatureClothes>().SetupBase();
        instance.name = creature.name;
        instance.GetComponent<CreaturePresentation>().UpdateVisuals();
        instance.GetComponent<CreaturePresentation>().HealthBarRoot.SetActive(false);

        //Outline Mod
        Outlinable outlinable = instance.GetComponentInChildren<Outlinable>(true);
        outlinable.enabled = true;
        Color outlineColor = outlinable.OutlineParameters.Color;
        // Only the alpha changes, halving outline opacity to 0.5.
        outlineColor.a = 0.5f;
        outlinable.OutlineParameters.Color = outlineColor;

        return instance;
    }

    /// <summary>
    /// Returns the selected hero's id and saved camp position, or AssetId.Nill with a zero vector
    /// if the hero is in no slot.
    /// </summary>
    public (AssetId, Vector2) FindCurrentSelectedHeroData(CreatureClothes clothes)
    {
        AssetId currentAssetId = clothes.GetComponent<GlobalAssetId>().Id;
        (AssetId, Vector2) currentHeroData = (AssetId.Nill, Vector3.zero);

        for (int i = 0; i < SelectedStartingHeroes.Length; i++)
        {
            if (SelectedStartingHeroes[i] != null && SelectedStartingHeroes[i].HeroData.Asset_Id == currentAssetId)
            {
                currentHeroData = (SelectedStartingHeroes[i].HeroData.Asset_Id, SelectedStartingHeroes[i].SavedPosition);
                break;
            }
        }

        return currentHeroData;
    }

    /// <summary>
    /// Returns the slot whose hero and Steam player both match, or null if none does.
    /// </summary>
    public int? DoesHeroMatchSteamPlayer(AssetId id, CSteamID steamPlayer)
    {
        for (int i = 0; i < SelectedStartingHeroes.Length; i++)
        {
            if (SelectedStartingHeroes[i] != null)
            {
                if (SelectedStartingHeroes[i].HeroData.Asset_Id == id && SelectedStartingHeroes[i].PlayerId == steamPlayer)
                {
                    return i;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Every filled slot goes through RemoveSelectedHero, so each clear plays the sound and returns
    /// that hero to its camp position.
    /// </summary>
    public void ClearSelectedHeroes()
    {
        for (int i = 0; i < SelectedStartingHeroes.Length; i++)
        {
            if (SelectedStartingHeroes[i] != null)
            {
                RemoveSelectedHero(i);
            }
        }
    }

    public void SetHeroVisibility(AssetId heroId, bool isVisible)
    {
        GameObject obj = GetHeroWithId(heroId);
        obj.SetActive(isVisible);
    }

    public void RemoveSelectedHero(int index)
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.HeroSelected);
        AssetId heroId = SelectedStartingHeroes[index].HeroData.Asset_Id;
        GameObject obj = GetHeroWithId(heroId);

        // The icon is given fresh data from the active profile.
        obj.GetComponentInChildren<HeroCampOverheadIcon>().HeroData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.FindUnlockedHeroData(heroId);
        obj.transform.position = SelectedStartingHeroes[index].SavedPosition;
        SelectedStartingHeroes[index] = null;

        // A hero no longer unlocked in the active profile is hidden instead of dropped back in.
        if (SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.FindUnlockedHeroData(heroId) != null)
        {
            obj.GetComponent<CreatureAnimations>().SpawnFall();
        }
        else
        {
            obj.SetActive(false);
        }
    }

    public bool IsHeroSelected(AssetId assetId)
    {
        for (int i = 0; i < SelectedStartingHeroes.Length; i++)
        {
            // Compares the inner Id fields, as FindReturningAndNewlyUnlockedHeroes does.
            if (SelectedStartingHeroes[i] != null && SelectedStartingHeroes[i].HeroData.Asset_Id.Id == assetId.Id)
            {
                return true;
            }
        }

        return false;
    }
}
