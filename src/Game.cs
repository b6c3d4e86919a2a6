using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Game : SingletonMonoBehaviour<Game>
{
    // A game starts sometime after the main menu button to play is clicked.

    // The major state is stored here for what is going on in the game.
    public GameStateId State { get; set; }

    public enum GameStateId
    {
        Loading,
        WaitingForAllPlayersToCompleteLoading,
        Playing,
        Victory,
        Defeat
    }

    // These track all the players.
    public Player[] Players;

    // We keep a hard list of hero references of people spawned from the dungeon. This is because we deactivate entire areas and the regular lists won't include them until we activate that floor again.
    [System.NonSerialized]
    public List<GameObject> RegisteredHeroes = new List<GameObject>();

    public class CreatureWaitingAtExitData
    {
        // These are the creatures waiting to enter the next map area.
        public Player OwnerRef;
        public Creature CreatureRef;

        public MapData.LinkedPositionData NextFloorData;
    }

    public List<CreatureWaitingAtExitData> CreaturesWaitingForExit = new List<CreatureWaitingAtExitData>();

    // We track the upgrades here, and offer them to the user to drag to heroes. This way, if they quit or pause, they can move the upgrades back and forth.
    public List<PowerSlot> ActiveRunes = new List<PowerSlot>();

    public List<PowerSlot> PartyCards = new List<PowerSlot>();
    public Transform CameraStartingPosition;

    public List<AssetId> ReleasedHeroesFromCage = new List<AssetId>();

    [Header("Debug")]
    public int FramesWithoutEvenBlockers;

    public int CoinsCollected;
    public List<ChestSpecialItems.SpecialLootId> SpecialItemsCollected = new List<ChestSpecialItems.SpecialLootId>();

    public List<VictoryObjective> VictoryObjectives = new List<VictoryObjective>();

    public GameObject TextEffectPrefab;

    // We get a reference to the player component.
    public Player GetPlayer(PlayerId id)
    {
        // Look for the player by matching ids.
        for (int i = 0; i < Players.Length; i++)
        {
            if (Players[i].Id == id)
            {
                return Players[i];
            }
        }

        // None found.
        return null;
    }

    private void Start()
    {
        // Set the active scene to the one containing this game object. This way, assets Unity creates at runtime will also be placed in the scene.
        SceneManager.SetActiveScene(gameObject.scene);

        if (PlayerProfile.PreviousScene == PlayerProfile.SceneId.HeroCamp)
        {
            string questName = "";
            AssetId questId = PlayerProfile.Instance.ActiveProfile.Session.LastQuestId;

            // Empty dungeon is the tutorial scene, so no localized name... (also, in case we forget to check when adding more scenes)
            QuestDatabase.LevelData questData = PlayerProfile.Instance.FindQuestInDatabase(questId);
            if (questData != null)
            {
                (TextData, TextData, TextData[]) questLocalization = questData.FetchLocalizationData();
                questName = LocalizationController.Instance.GetEnglishVersionOfKey(questLocalization.Item1.TextKey);
            }

            RichPresenceManager.Instance.SetPresence(PresenceId.Quest, questName);
        }
    }

    protected override void OnDestroy()
    {
        if (SteamLobby.Instance != null && SteamLobby.Instance.IsInLobby())
        {
            // Clearing the member flag on destroy stops a later session from reading a stale
            // load-complete.
            SteamMatchmaking.SetLobbyMemberData(SteamLobby.Instance.myLobbyId, "IsLoadComplete", null);
        }

        base.OnDestroy();
    }

    private void Update()
    {
        switch (State)
        {
            case GameStateId.Loading:
                WorldCameraManager.Instance.CameraRef.cullingMask = (int)WorldCameraManager.Instance.CullingMaskGame;

                // Use the Steam Lobby for an initial seed for this map.
                int seed = (int)DateTime.Now.Ticks;

                if (SteamLobby.Instance.IsInLobby())
                {
                    // In a lobby every client parses the shared "Seed" lobby value, so all
                    // machines seed RNG identically and build the same map; a missing or
                    // non-numeric value makes Int32.Parse throw. Offline, the cast keeps only the
                    // low 32 bits of the clock ticks.
                    seed = Int32.Parse(SteamLobby.Instance.GetLobbyData("Seed"));
                }

                Debug.Log("GAME SEED: " + seed);

                // RNG must be seeded before the map is built and heroes spawn, otherwise the
                // random layout differs between lobby members.
                RNG.Initialize(seed);

                PlayerProfile.Instance.ActiveProfile.Session.TreasureCardsFound.Clear();

                // Create the map.
                MapData data = new();
                data.Load(PlayerProfile.ActiveLevelBytes);
                Map.Instance.Build();

                //
                // Set up the player characters.
                //

                // Add a playable character for each seat.
                for (int i = 0; i < HeroCamp.SelectedStartingHeroes.Length; i++)
                {
                    GameObject heroCharacter = SpawnHumanPlayerCharacter(i);

                    CreatureWaitingAtExitData waitingData = new CreatureWaitingAtExitData();
                    waitingData.CreatureRef = heroCharacter.GetComponent<Creature>();
                    // The starting heroes go through the same exit queue as stair transfers, so
                    // ChangeActiveFloor places them on the starting floor.
                    CreaturesWaitingForExit.Add(waitingData);

                    if (SteamLobby.Instance.IsInLobby())
                    {
                        // Each hero's owner is the Player whose index matches the picker's
                        // position in the lobby member list; a picker missing from the lobby stops
                        // loading with an exception.
                        int? idx = SteamLobby.Instance.GetIndexOfLobbyMember(HeroCamp.SelectedStartingHeroes[i].PlayerId);
                        if (idx.HasValue)
                        {
                            waitingData.OwnerRef = Players[idx.Value];
                        }
                        else
                        {
                            throw new Exception("the user is not in the lobby to get index");
                        }
                    }
                    else
                    {
                        waitingData.OwnerRef = Players[0];
                    }
                }

                if (SteamLobby.Instance.IsInLobby())
                {
                    int? idx = SteamLobby.Instance.GetIndexOfLobbyMember(SteamUser.GetSteamID());
                    if (idx.HasValue)
                    {
                        PlayerInput.Instance.PlayerRef = Players[idx.Value] as HumanPlayer;
                    }
                    else
                    {
                        throw new Exception("the user is not in the lobby to get index");
                    }
                }
                else
                {
                    PlayerInput.Instance.PlayerRef = Players[0] as HumanPlayer;
                }

                // The starting floor is the first map area with a direct child holding a
                // StartLocationTrigger.
                int? floorIndex = GetFloorIndexForStartLocations();
                if (floorIndex.HasValue)
                {
                    ChangeActiveFloor(floorIndex.Value, null);
                }
                else
                {
                    UIGlobalMessageBox.Instance.Show("No starting locations detected", null, null, false, null);
                }

                MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.LoadingCompleted, null);

                State = GameStateId.WaitingForAllPlayersToCompleteLoading;

                CameraManagement.Instance.SetNewDefaults(CameraStartingPosition);

                // If we are making video, set camera closer to starting position compared to gameplay.
                if (GameBoot.Instance.IsVideoBuild)
                {
                    CameraManagement.Instance.ResetToPosition(new Vector3(42.88533f, 8.287089f, -61));
                    WizardVoice.Instance.Play(WizardVoice.Instance.WhoDaresChallengeMe, 0.5f, true);
                    Pouch.Instance.AddCoins(60);
                }
                else
                {
                    WizardVoice.Instance.Play(WizardVoice.Instance.PrepareToDie, true);
                }

                StartCoroutine(WaitFrameAndZoomInEffect());
                AudioSoundtrack.Instance.PlayDungeon();

                // We can start telling other players that we're load complete SteamLobby
                if (SteamLobby.Instance.IsInLobby())
                {
                    SteamMatchmaking.SetLobbyMemberData(
                        SteamLobby.Instance.myLobbyId,
                        "IsLoadComplete",
                        "true");
                }
                break;
            
            case GameStateId.WaitingForAllPlayersToCompleteLoading:

                // If the lobby is online then wait for all members to finish loading
                if (SteamLobby.Instance != null && SteamLobby.Instance.IsInLobby())
                {
                    // This state returns each frame until every lobby member has loaded, so no one
                    // starts playing early.
                    if (!UISteamLobby.Instance.HaveAllPlayersLoaded())
                    {
                        return;
                    }

                    // Await the lobby owner and send the signal for the lobby start    
                    if (SteamLobby.Instance.IsInLobby())
                    {
                        // Owner waits for when all the players are loaded and sets data in the lobby info for other people to be able to detect transition.
                        if (SteamLobby.Instance.IsLobbyOwner())
                        {
                            // Once everyone has loaded, the owner clears the quest and
                            // hero-selection lobby keys, and each member clears its own ready
                            // flag.
                            SteamLobby.Instance.SetLobbyData("QuestIndex", null);
                            for (int i = 0; i < UISteamLobby.MetaData_SelectedHero.Length; i++)
                            {
                                SteamMatchmaking.SetLobbyData(SteamLobby.Instance.myLobbyId, UISteamLobby.MetaData_SelectedHero[i], null);
                            }
                        }

                        SteamMatchmaking.SetLobbyMemberData(
                            SteamLobby.Instance.myLobbyId,
                            "IsReadyToPlay",
                            null);
                    }

                    CharacterTurnSystem.Instance.DelayGame(1.0f);
                    State = GameStateId.Playing;
                }
                else
                {
                    CharacterTurnSystem.Instance.DelayGame(1.0f);
                    State = GameStateId.Playing;
                }
                break;
            case GameStateId.Playing:
                TrackVictoryDefeatConditionsThroughExitStairs();
                break;
        }

    }

    public void SetCursorPosition(InputActions.CursorPosition cursorData)
    {
        HumanPlayer human = GetPlayer((PlayerId)cursorData.PlayerId) as HumanPlayer;
        human.CursorGridPosition = cursorData.CursorGridPosition;

        if (cursorData.CursorGridPosition.HasValue)
        {
            human.CursorFloorRaycast = Map.Instance.MapAreaRef.TileAt<Floor>(cursorData.CursorGridPosition.Value);
        }
        else
        {
            human.CursorFloorRaycast = null;
        }
    }

    IEnumerator WaitFrameAndZoomInEffect()
    {
        // Waiting two frames before zooming in.
        yield return null;
        yield return null;
        CameraManagement.Instance.PlayZoomInAnimation();
    }

    // We spawn a full creature object. This is purposely done before the map is loaded and activated, so that the creatures register in Start() if that wants to be used proper.
    public GameObject SpawnHumanPlayerCharacter(int selectedStartHeroIndex)
    {
        // Get the heroes used from the native login, forward to the actor.
        GameObject heroPrefab = PrefabLibrary.Instance.FindCharacter(HeroCamp.SelectedStartingHeroes[selectedStartHeroIndex].HeroData.Asset_Id);
        // Heroes spawn at (0,0) and are placed properly later by ChangeActiveFloor.
        GameObject heroDataInstance = Map.Instance.MapAreaRef.SpawnCreatureAt(heroPrefab, 0, 0);
        Creature creatureRef = heroDataInstance.GetComponent<Creature>();

        CreatureClothes clothes = heroDataInstance.GetComponentInChildren<CreatureClothes>(true);

        // Copy the hero card upgrades the user has available. We do this on spawn as they could have modified their active upgrades before entering a new quest.
        PlayerProfile.UnlockedCharacterData heroData = HeroCamp.SelectedStartingHeroes[selectedStartHeroIndex].HeroData;
        if (heroData != null)
        {
            // Apply card upgrades in order.
            for (int i = 0; i < heroData.HeroCards.Count; i++)
            {
                GameObject powerCardPrefab = PrefabLibrary.Instance.FindGlobalAssetidInList(heroData.HeroCards[i], clothes.HeroCards);
                creatureRef.AddNewPower(powerCardPrefab);
            }

            // Apply equipment in order, even if they do nothing. The localization codes will be empty, and they will be in the same order.
            for (int i = 0; i < heroData.Potions.Count; i++)
            {
                GameObject powerCardPrefab = PrefabLibrary.Instance.FindGlobalAssetidInList(heroData.Potions[i], PrefabLibrary.Instance.Potions);
                creatureRef.AddNewPower(powerCardPrefab);
            }

            // Apply equipment in order, even if they do nothing. The localization codes will be empty, and they will be in the same order.
            for (int i = 0; i < heroData.Equipment.Count; i++)
            {
                GameObject equipmentPrefab = PrefabLibrary.Instance.FindGlobalAssetidInList(heroData.Equipment[i], PrefabLibrary.Instance.Equipment);
                creatureRef.AddNewPower(equipmentPrefab);
            }

            // Apply equipment in order, even if they do nothing. The localization codes will be empty, and they will be in the same order.
            for (int i = 0; i < heroData.Runes.Count; i++)
            {
                GameObject equipmentPrefab = PrefabLibrary.Instance.FindGlobalAssetidInList(heroData.Runes[i], PrefabLibrary.Instance.Runes);
                creatureRef.AddNewPower(equipmentPrefab);
            }
            
            clothes.ApplyWellRestedFactor(heroData);
        }

        // Heroes are kept here because ones on inactive floors drop out of the regular lists, yet
        // they still count for defeat and death penalties.
        RegisteredHeroes.Add(heroDataInstance);
        return heroDataInstance;
    }

    private void TrackVictoryDefeatConditionsThroughExitStairs()
    {
        int heroCount = 0;

        int monsterArmyCount = 0;
        // Creatures of every player except the dungeon master are counted, leaving summons out;
        // the stairs only advance once this reaches zero.
        for (int p = 0; p < Players.Length; p++)
        {
            if (Players[p].Id == PlayerId.ComputerDungeonMaster)
            {
                continue;
            }

            for (int i = 0; i < Players[p].CreaturesUnderMyCommand.Count; i++)
            {
                if (Players[p].CreaturesUnderMyCommand[i].IsSummon == false)
                {
                    monsterArmyCount++;
                }
            }
        }

        for (int i = 0; i < RegisteredHeroes.Count; i++)
        {
            if (RegisteredHeroes[i].GetComponent<Health>().IsDead == false)
            {
                heroCount++;
            }
        }

        // Defeat and objective victory are checked only while the turn system has no active or
        // waiting events, so an animation still running cannot end the quest part-way.
        if (heroCount == 0
            && CharacterTurnSystem.Instance.ActiveEvents.Count == 0
            && CharacterTurnSystem.Instance.WaitingEvents.Count == 0)
        {
            Defeat();
        }
        else if (VictoryObjectives.Count > 0
            && CharacterTurnSystem.Instance.ActiveEvents.Count == 0
            && CharacterTurnSystem.Instance.WaitingEvents.Count == 0)
        {
            int completed = 0;
            for (int i = 0; i < VictoryObjectives.Count; i++)
            {
                if (VictoryObjectives[i].IsCompleted)
                    completed++;
            }

            if (completed == VictoryObjectives.Count)
                Victory();
        }
        else
        {
            if (monsterArmyCount == 0)
            {
                if (CreaturesWaitingForExit.Count > 0)
                {
                    // Victory through the stairs counts only when the first waiting creature has
                    // no next floor, or its floor index is beyond the map's children, so there is
                    // no floor left to go to.
                    if (CreaturesWaitingForExit[0].NextFloorData == null
                        || Map.Instance.transform.childCount <= CreaturesWaitingForExit[0].NextFloorData.Floor)
                    {
                        // All monsters are waiting at the stairs.
                        if (CreaturesWaitingForExit.Count == heroCount)
                        {
                            Victory();
                        }
                    }
                }
            }
        }
    }

    public void ChangeFloorIfAllHeroesExited()
    {
        int monsterArmyCount = 0;
        for (int p = 0; p < Players.Length; p++)
        {
            if (Players[p].Id == PlayerId.ComputerDungeonMaster)
            {
                continue;
            }

            for (int i = 0; i < Players[p].CreaturesUnderMyCommand.Count; i++)
            {
                if (Players[p].CreaturesUnderMyCommand[i].IsSummon == false)
                {
                    monsterArmyCount++;
                }
            }
        }

        if (monsterArmyCount == 0)
        {
            // Go to the next floor. There was no message, the user clicked the teleport which automatically moves them.
            if (CreaturesWaitingForExit.Count > 0
                && CreaturesWaitingForExit[0].NextFloorData != null
                && Map.Instance.transform.childCount > CreaturesWaitingForExit[0].NextFloorData.Floor)
            {
                // The whole queue moves to the floor and position of the first waiting creature.
                ChangeActiveFloor(CreaturesWaitingForExit[0].NextFloorData.Floor, new Vector2Int((int)CreaturesWaitingForExit[0].NextFloorData.X, (int)CreaturesWaitingForExit[0].NextFloorData.Y));
            }
        }
    }

    public bool CanSaveQuestProgress()
    {
        if (PlayerProfile.PreviousScene == PlayerProfile.SceneId.Creator ||
            PlayerProfile.PreviousScene == PlayerProfile.SceneId.Steamworld ||
            PlayerProfile.PreviousScene == PlayerProfile.SceneId.Demo)
        {
            return false;
        }

        return true;
    }
    
    [NaughtyAttributes.Button]
    private void Victory()
    {
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.Victory);
        State = GameStateId.Victory;

        if (CanSaveQuestProgress())
        {
            SaveQuestProgress(true);
        }
        else
        {
            // On new practise arenas we don't save anything.
            Pouch.Instance.RemoveCoins(CoinsCollected);
        }

        // Turning off the component stops Update, so victory or defeat fires only once.
        enabled = false;
        PlayerProfile.Instance.MarkAsChanged();

        VictoryDefeatScreen.Instance.Show_Victory();
    }

    private void SaveQuestProgress(bool victory)
    {
        SetWellRestedBonusAndDeathPenalty(victory);

        // Remember if the game has been completed so the Gulak can be spared if there are still alive heroes left.
        HeroCamp.IsVictoriousFromGulak = victory && PlayerProfile.Instance.ActiveProfile.Session.LastQuestId.Id == PrefabLibrary.FinalQuestId.Id;

        // Save the data to player profile. Mark it as saved as we don't want items being claimed later anymore.
        if (victory)
        {
            foreach(AssetId heroId in ReleasedHeroesFromCage)
            {
                if (PlayerProfile.Instance.UnlockHeroById(heroId))
                {
                    if (heroId == new AssetId(133788630956258043))
                    {
                        PlayerProfile.UnlockedCharacterData data = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(new AssetId(133788630956258043));
                        data.HeroCards.Add(new AssetId(133875956949248554));
                        data.UnlockedHeroCards.Add(new AssetId(133875956949248554));
                    } 
                    else if (heroId == new AssetId(133788630955960147))
                    {
                        PlayerProfile.UnlockedCharacterData data = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(new AssetId(133788630955960147));
                        data.HeroCards.Add(new AssetId(133875956948933431));
                        data.UnlockedHeroCards.Add(new AssetId(133875956948933431));
                    }
                }
            }

            PlayerProfile.Instance.ActiveProfile.TreasureCards.AddRange(PlayerProfile.Instance.ActiveProfile.Session.TreasureCardsFound);

            AssetId questId = PlayerProfile.Instance.ActiveProfile.Session.LastQuestId;
            PlayerProfile.QuestProgressData questProgress = PlayerProfile.Instance.FindQuestProgressData(questId);
            
            QuestDatabase.LevelData d = PlayerProfile.Instance.FindQuestInDatabase(questId);
            bool reward = true;
            // d comes from the quest database lookup and is null for quests without an entry,
            // such as the tutorial.
            if (d != null && d.IsRewardOnlyOnce)
            {
                // One-time quests pay out only when CompletedAttempts was zero before this win.
                // The counter goes up afterwards either way, so the check has to come first.
                reward = questProgress.CompletedAttempts == 0;
            }
            questProgress.CompletedAttempts++;

            // We hand over everything only once to prevent replaying the same until we implement powers that can be claimed only once.
            if (reward)
            {
                if (GameBoot.Instance.GameBootOption != GameBoot.GameBootOptions.Demo)
                {
                    int preTutorialQuestCount = PlayerProfile.Instance.GetCountsOfCompletedAndFailedQuests().Item1;
                    Debug.Log("Number of completed quests: " + preTutorialQuestCount);
                    
                    // The count is read before this quest is recorded by that query, so 2 means
                    // this is the third completed quest, and the extra heroes unlock on it.
                    if (preTutorialQuestCount == 2)
                    {
                        // On the third completed quest unlock the remaining heroes.
                        PlayerProfile.Instance.UnlockHeroById(PrefabLibrary.ArcherId);
                        PlayerProfile.Instance.UnlockHeroById(PrefabLibrary.LancerId);
                        PlayerProfile.Instance.UnlockHeroById(PrefabLibrary.KnightId);
                        PlayerProfile.Instance.UnlockHeroById(PrefabLibrary.FireMageId);
                        PlayerProfile.Instance.UnlockHeroById(PrefabLibrary.SavagerId);
                    }
                }

                PlayerProfile.Instance.ModifyCollectedCoins(CoinsCollected);
                PlayerProfile.Instance.AddNewSpecialItems(SpecialItemsCollected);
            }
        }
        else
        {
            AssetId questId = PlayerProfile.Instance.ActiveProfile.Session.LastQuestId;
            PlayerProfile.QuestProgressData questProgress = PlayerProfile.Instance.FindQuestProgressData(questId);
            questProgress.FailedAttempts++;
        }
    }

    private void SetWellRestedBonusAndDeathPenalty(bool victory)
    {
        // AssetId 1 is the practise arena; rest factors and death penalties stay unchanged there.
        if (PlayerProfile.Instance.ActiveProfile.Session.LastQuestId == new AssetId(1)) // Practise arena
        {
            return;
        }

        foreach (PlayerProfile.UnlockedCharacterData hero in PlayerProfile.Instance.ActiveProfile.UnlockedHeroes)
        {
            bool heroParticipatedInQuest = false;
            foreach (HeroCamp.StartingHeroData startingHero in HeroCamp.SelectedStartingHeroes)
            {
                if (startingHero.HeroData.Asset_Id.Id == hero.Asset_Id.Id)
                {
                    // In a lobby, a copy of this hero picked by another Steam user does not count
                    // as this profile's hero taking part, so the loop stops without setting
                    // heroParticipatedInQuest.
                    if (SteamLobby.Instance != null && SteamLobby.Instance.IsInLobby() && startingHero.PlayerId != SteamUser.GetSteamID())
                    {
                        break;
                    }
                    heroParticipatedInQuest = true;
                    break;
                }
            }

            if (heroParticipatedInQuest)
            {
                if (victory)
                {
                    // On victory the penalty applies only if every spawned copy of this hero is
                    // dead; one living copy clears it.
                    hero.HasDeathPenalty = IsAllInstancesOfHeroDead(hero.Asset_Id);
                }
                else // Failure
                {
                    hero.HasDeathPenalty = true;
                }

                if (hero.HasDeathPenalty)
                {
                    hero.WellRestedFactor = 0;
                }
                else if (hero.WellRestedFactor > 0)
                {
                    hero.WellRestedFactor = 0;
                }
                else
                {
                    // Only a participating hero with no penalty and a factor already at zero or
                    // below goes further negative, one step per quest in a row without rest.
                    // Example: 0 becomes -1, then -2.
                    hero.WellRestedFactor--; // We use another variable to show that the hero has not been able to rest instead of remove it, so he still has cosmetics to render
                }
            }
            else // Hero stayed behind and rested
            {
                if (hero.HasDeathPenalty || hero.WellRestedFactor < 0)
                {
                    hero.WellRestedFactor = 0;
                }
                else
                {
                    // Resting raises the factor by one per quest sat out, capped at 8. Example: 7
                    // becomes 8, and 8 stays 8. A hero coming back from a penalty or from a
                    // negative factor restarts at 0 first.
                    hero.WellRestedFactor++;
                    if (hero.WellRestedFactor > 8)
                    {
                        hero.WellRestedFactor = 8;
                    }
                }

                hero.HasDeathPenalty = false;
            }
        }
    }

    public bool IsAllInstancesOfHeroDead(AssetId heroId)
    {
        bool fullyDead = true;
        
        for (int i = 0; i < RegisteredHeroes.Count; i++)
        {
            // A hero matches by the Id inside GlobalAssetId; any living copy makes the result
            // false.
            if (RegisteredHeroes[i].GetComponentInChildren<GlobalAssetId>().Id.Id == heroId.Id
                && RegisteredHeroes[i].GetComponent<Health>().IsDead == false)
            {
                fullyDead = false;
                break;
            }
        }

        return fullyDead;
    }

    private void Defeat()
    {
        if (PlayerProfile.PreviousScene != PlayerProfile.SceneId.Creator
            && PlayerProfile.PreviousScene != PlayerProfile.SceneId.Steamworld
            && PlayerProfile.PreviousScene != PlayerProfile.SceneId.Demo)
        {
            SaveQuestProgress(false);
        }

        // On defeat the coins gathered this quest are always taken back, whether or not progress
        // is saved.
        Pouch.Instance.RemoveCoins(CoinsCollected);
        State = GameStateId.Defeat;
        enabled = false;
        PlayerProfile.Instance.MarkAsChanged();
        VictoryDefeatScreen.Instance.Show_Defeat();
    }

    public IEnumerator SwitchStateWithDelay(float delay, GameStateId state)
    {
        yield return new WaitForSeconds(delay);

        State = state;
    }

    private int? GetFloorIndexForStartLocations()
    {
        for (int i = 0; i < Map.Instance.transform.childCount; i++)
        {
            Transform mapArea = Map.Instance.transform.GetChild(i);
            for (int k = 0; k < mapArea.childCount; k++)
            {
                if (mapArea.GetChild(k).GetComponent<StartLocationTrigger>() != null)
                {
                    return i;
                }
            }
        }

        return null;
    }

    public void ChangeActiveFloor(int index, Vector2Int? appearAtPosition)
    {
        CharacterTurnSystem.Instance.HandleCombatStateFromFloorChange();

        MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.ChangeFloor, null);
        // Dungeon master creatures on the floor being left are unregistered from turns and taken
        // out of Players[3]'s command, so they do not act while their area is inactive. The code
        // assumes index 3 is the dungeon master.
        for (int i = 0; i < Map.Instance.MapAreaRef.transform.childCount; i++)
        {
            Creature creature = Map.Instance.MapAreaRef.transform.GetChild(i).GetComponent<Creature>();
            if (creature == null)
                continue;
            if (creature.PlayerOwnerRef == null)
                continue;

            if (creature.PlayerOwnerRef.Id == PlayerId.ComputerDungeonMaster)
            {
                creature.UnregisterWithTurnSystem();
                Players[3].RemoveCreatureFromMyCommand(creature);
            }
        }

        // The new area must be active before start locations, stairs and ownerless creatures are
        // looked up, because those queries read MapAreaRef.
        Map.Instance.ActivateMapArea(index);

        List<StartLocationTrigger> startLocations = new List<StartLocationTrigger>();
        for (int i = 0; i < Map.Instance.MapAreaRef.transform.childCount; i++)
        {
            StartLocationTrigger parent = Map.Instance.MapAreaRef.transform.GetChild(i).GetComponent<StartLocationTrigger>();
            if (parent != null)
            {
                startLocations.Add(parent);
            }
        }

        List<Vector2Int> locationsPlacedAt = new List<Vector2Int>();

        ExitTile newStair = null;
        if (appearAtPosition != null)
        {
            newStair = Map.Instance.MapAreaRef.TileAt<ExitTile>(appearAtPosition.Value);
        }

        for (int i = 0; i < CreaturesWaitingForExit.Count; i++)
        {
            Creature creature = CreaturesWaitingForExit[i].CreatureRef;

            // Parent the creatures to the map area.
            creature.transform.SetParent(Map.Instance.MapAreaRef.transform);

            Vector2Int locationToSpawn = new Vector2Int(0, 0);
            // When arriving by stairs, each creature takes the first free spot around the stair;
            // with none free it falls back to (0,0). Without stairs, each creature takes the next
            // start location in order, one each.
            if (newStair != null)
            {
                List<Vector2Int> availableSpawnLocations = Queries.CreatePointsAroundMapObjectCreatureCanStandOn(creature.GetComponent<MapObject>(), newStair.GetComponent<MapObject>(), false);
                // There should be at least one position, since the arrow is showing that the creature can fit there if the player clicks, and this is the same calculation.
                // @note we just put them on the first spot. The arrow could be displayed in the UI as a better way to let the player choose where to spawn them.
                if (availableSpawnLocations.Count > 0)
                {
                    locationToSpawn = availableSpawnLocations[0];
                }
            }
            else if (startLocations.Count > 0)
            {
                // This is a tutorial map. The starting moves were defined there.
                locationToSpawn = startLocations[0].GetComponent<MapObject>().GridPosition;
                // Removing the used start location means two heroes never share one spot; if there
                // are more heroes than start locations, the rest land at (0,0).
                startLocations.RemoveAt(0);
            }

            CreaturesWaitingForExit[i].OwnerRef.AddCreatureToMyCommand(creature);
            creature.GetComponent<MapObject>().GridPosition = locationToSpawn;
            Map.Instance.MapAreaRef.InsertMapObject(creature.GetComponent<MapObject>());

            creature.gameObject.SetActive(true);
            
            creature.RegisterWithTurnSystem();

            // Must come after registration.
            creature.transform.localPosition = Queries.GetRenderCoordinatesFromGridCell(locationToSpawn.x, locationToSpawn.y);

            locationsPlacedAt.Add(locationToSpawn);
        }

        for (int i = 0; i < Map.Instance.MapAreaRef.transform.childCount; i++)
        {
            Creature creature = Map.Instance.MapAreaRef.transform.GetChild(i).GetComponent<Creature>();
            if (creature == null)
                continue;
            // Ownerless living creatures on the new floor become the dungeon master's. Only ones
            // active in the hierarchy join the turn system.
            if (creature.PlayerOwnerRef == null)
            {
                if (creature.GetComponent<Health>().IsDead == false)
                {
                    Players[3].AddCreatureToMyCommand(creature);
                    if (creature.gameObject.activeInHierarchy)
                        creature.RegisterWithTurnSystem();
                }
            }
        }

        // locationsPlacedAt[0] throws if the queue was empty, so this method expects at least one
        // creature waiting.
        Vector2 renderedCenteredPosition = Queries.GetRenderCoordinatesFromGridCell(locationsPlacedAt[0].x, locationsPlacedAt[0].y);

        CameraManagement.Instance.FocusOnPosition(renderedCenteredPosition);

        if (GameBoot.Instance.IsGamepadVersion())
        {
            GameGamepadInput.Instance.CursorGridPosition = locationsPlacedAt[0];
            GameGamepadInput.Instance.HandIndicatorWorldPosition = renderedCenteredPosition;
        }
        
        // Set exploration after loading them properly. Otherwise healthbar and retaliate indicators will be visible also for non-explored.
        CreaturesWaitingForExit.Clear();
        Map.Instance.MapAreaRef.Reveal(locationsPlacedAt);

        Map.Instance.MapAreaRef.ActivatePathfinding();

        CharacterTurnSystem.Instance.DelayGame(0.5f);
    }

    // We spawn a gameobject and parent it to the game.
    public void AddActiveRune(GameObject prefab)
    {
        GameObject go = GameObject.Instantiate(prefab, transform);

        PowerSlot newInventoryItem = new PowerSlot();
        newInventoryItem.OriginalPrefabRef = prefab;
        newInventoryItem.PowerPrefabInstance = go.GetComponent<BasePower>();
        newInventoryItem.Charges = 1;
        newInventoryItem.Owner = null;
        newInventoryItem.Initialize();

        ActiveRunes.Add(newInventoryItem);
    }

    public void AddPartyCard(GameObject prefab)
    {
        GameObject go = GameObject.Instantiate(prefab, transform);

        PowerSlot newInventoryItem = new PowerSlot();
        newInventoryItem.OriginalPrefabRef = prefab;
        newInventoryItem.PowerPrefabInstance = go.GetComponent<BasePower>();
        newInventoryItem.Charges = 1;
        newInventoryItem.Owner = null;
        newInventoryItem.Initialize();

        PartyCards.Add(newInventoryItem);
    }

    public void PlayTextEffect(Vector3 position, string text)
    {
        // Text and background.
        GameObject textObject = Instantiate(TextEffectPrefab);
        float time = 1.5f;
        textObject.GetComponent<TextMeshPro>().text = text;
        textObject.transform.position = position - new Vector3(0, 0, 0.2f);
        textObject.transform.position += new Vector3(0, 0, 1.28f);

        textObject.transform.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-10, 10));

        textObject.transform.DOMoveZ(-2, time);
        textObject.transform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), time);
        StartCoroutine(TextEffectRoutine(textObject, time));
    }

    IEnumerator TextEffectRoutine(GameObject g, float delay)
    {
        // The text stays solid for half the time, then fades over the other half before being
        // destroyed. With 1.5 s that is 0.75 s each.
        yield return new WaitForSeconds(delay * 0.5f);

        g.GetComponent<TextMeshPro>().DOFade(0, delay * 0.5f);

        yield return new WaitForSeconds(delay * 0.5f);

        Destroy(g);
    }
}
