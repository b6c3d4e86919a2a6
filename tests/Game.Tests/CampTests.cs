/*
 * Drives the hero camp through stepped frames, simulated mouse clicks and key presses: booting the
 * camp, buying equipment at the blacksmith, renaming a hero, accepting a quest at the elder and
 * choosing a three-hero party. BootCamp registers the camp scene builders, boots into the camp,
 * installs a two-quest database and steps frames until the camp reports that loading has finished.
 * Run advances frames and keeps the first engine exception in the shared static First, which
 * NoExceptions checks together with the engine's exception count. Click turns a world point into a
 * screen point and presses and releases a mouse button on separate frames. Some tests read the
 * saved profile file back from disk to check what was persisted, not only the state in memory.
 */
using System.Linq;
using D_I_V_I_N_E;
using GameTests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace GameTests
{
    public class CampTests : EngineTest
    {
        private readonly ITestOutputHelper Output;

        public CampTests(ITestOutputHelper output)
        {
            Output = output;
        }

        /// <summary>
        /// The first of the two quests BootCamp installs. It is static so tests can compare against
        /// its asset bytes and pass it to AddNewQuestProgress after the boot.
        /// </summary>
        internal static QuestDatabase.LevelData Quest;

        /// <summary>Boots "host -- HeroCamp" with the camp scenes built, and waits until the heroes stand in the camp.</summary>
        internal static PlayerProfile BootCamp(System.Action<PlayerProfile.ProfileData> setup = null)
        {
            // Registers the camp scene builders before the boot that loads the camp scene.
            CampScene.Register();
            BootScene.Build(GameBoot.GameBootOptions.HeroCamp);
            // First is static and Run only records into it while it is null, so a value left over
            // from an earlier test must be cleared here.
            First = null;
            var profile = PlayerProfile.Instance;
            var database = ScriptableObject.CreateInstance<QuestDatabase>();
            Quest = new QuestDatabase.LevelData { Name = "Cave", LocalizationKeyword = "Cave", NumberOfNotes = 1, AssetRef = new TextAsset(new byte[] { 1, 2, 3 }), UniqueId = CampScene.QuestId };
            var next = new QuestDatabase.LevelData { Name = "Tower", LocalizationKeyword = "Tower", NumberOfNotes = 2, AssetRef = new TextAsset(new byte[] { 4, 5 }), UniqueId = CampScene.NextQuestId };
            // The order of QuestsInOrder fixes which quest is the first and which is the next one
            // the elder can reveal.
            database.QuestsInOrder = new[] { Quest, next };
            // Waits up to 100 frames for the active profile. The result is not asserted, and
            // exceptions raised in these frames only raise ExceptionCount.
            EngineLoop.RunUntil(() => profile.ActiveProfile != null, 100);
            // The setup callback edits the active profile before the loading loop below, so
            // changes such as an extra unlocked hero are in place while the camp is still loading.
            setup?.Invoke(profile.ActiveProfile);
            profile.QuestDatabase_FullGame = database;
            // Steps one frame at a time through Run so exceptions are recorded. If the camp never
            // finishes, the loop ends after 600 frames without failing, and the caller's own
            // asserts report it.
            for (int i = 0; i < 600 && !(HeroCamp.Instance != null && HeroCamp.Instance.HasFinishLoading); i++)
                Run(1);
            return profile;
        }

        /// <summary>
        /// Holds the earliest exception seen by Run. Once it is set, later exceptions only raise
        /// EngineLoop.ExceptionCount.
        /// </summary>
        internal static System.Exception First;

        internal static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Frame();
                // Only records while First is still null, so the report points at the first
                // failure rather than one that follows from it.
                if (First == null && EngineLoop.ExceptionCount > 0)
                    First = EngineLoop.LastException;
            }
        }

        internal static void NoExceptions()
        {
            // Uses First's text as the failure message, so a failing test shows the original
            // exception.
            Assert.True(First == null, First?.ToString());
            // Also checks the count, because exceptions thrown during EngineLoop.RunUntil calls
            // bypass Run and never reach First.
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        /// <summary>
        /// button 0 is the left button and 1 is the right one, since KeyCode.Mouse0 + 1 is Mouse1.
        /// The pointer moves on one frame, the button goes down on the next and up on the third, so
        /// the game sees a separate press and release.
        /// </summary>
        internal static void Click(Vector3 world, int button = 0)
        {
            Input.SetMousePosition(WorldCameraManager.Instance.CameraRef.WorldToScreenPoint(world));
            Run(1);
            Input.SetKey(KeyCode.Mouse0 + button, true);
            Run(1);
            Input.SetKey(KeyCode.Mouse0 + button, false);
            Run(1);
        }

        internal static Vector3 HeroPosition(AssetId id) => HeroCamp.Instance.GetHeroWithId(id).transform.position;

        [Fact]
        public void CampVisitBuysRenamesChoosesAQuestAndStartsIt()
        {
            var profile = BootCamp();
            NoExceptions();
            var camp = HeroCamp.Instance;
            // Four heroes spawn, but only three are active.
            Assert.Equal(4, camp.SpawnedHeroes.Count);
            Assert.Equal(3, camp.SpawnedHeroes.Count(h => h.activeSelf));

            // Blacksmith: open it with a click, pick the helmet for the barbarian's first slot.
            for (int i = 0; i < 4; i++)
                profile.ActiveProfile.QuestProgressList.Add(new PlayerProfile.QuestProgressData { CompletedAttempts = 1 });
            profile.ModifyCollectedCoins(12);
            Pouch.Instance.AddCoins(12);
            Click(GameObject.Find("BlacksmithTrigger").transform.position);
            var shop = UIBlacksmithScreen.Instance.ShopHandler;
            Assert.True(UIBlacksmithScreen.Instance.IsVisible());
            Run(60);
            // Opens the first card category. Its first card must be the first equipment id.
            shop.Show_CardsScreen(0);
            var helmet = shop.Root_Cards.GetChild(0).GetComponent<UICardContainer>();
            Assert.Equal(CampScene.EquipmentIds[0], helmet.StoredCardId);
            // Clicking the card buys it and raises the unlock screen, which is hidden before
            // stepping back out of the shop.
            helmet.Card.OnClicked(helmet.Card);
            Run(60);
            UIUnlockCardScreen.Instance.Hide();
            Run(60);
            // Going back from the category screen closes the blacksmith.
            shop.Show_PreviousScreen();
            Run(60);
            NoExceptions();
            Assert.False(UIBlacksmithScreen.Instance.IsVisible());
            Assert.Equal(7, profile.ActiveProfile.CollectedCoins);
            Assert.Equal(7, Pouch.Instance.CurrentCoinCount);

            // Hero screen: right-click the barbarian and rename him.
            Click(HeroPosition(PrefabLibrary.BarbarianId), 1);
            var heroScreen = UIHeroScreen.Instance;
            Assert.True(heroScreen.IsVisible());
            // The name field is selected, edited with surrounding spaces and then deselected, and
            // Escape closes the screen. The saved name must come out trimmed to "Conan".
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(heroScreen.Name.gameObject);
            heroScreen.OnSelectInputFieldForName();
            heroScreen.Name.text = "  Conan ";
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            Input.SetKey(KeyCode.Escape, true);
            Run(1);
            Input.SetKey(KeyCode.Escape, false);
            Run(60);
            Assert.False(heroScreen.IsVisible());
            NoExceptions();

            // Elder: click him, open the revealed first quest and accept it.
            Click(GameObject.Find("ElderTrigger").transform.position);
            Run(60);
            var elder = UIElderScreen.Instance;
            Assert.True(elder.FirstQuest.IsRevealed);
            elder.FirstQuest.OnPointerClick();
            CampScene.Press(CampScene.ElderAccept);
            Run(60);
            Assert.False(elder.IsVisible());
            // Assert.Same checks reference identity: accepting the quest must hand over the quest
            // asset's own byte array as the active level.
            Assert.Same(Quest.AssetRef.bytes, PlayerProfile.ActiveLevelBytes);
            NoExceptions();

            // Three heroes by left click; the quest starts.
            foreach (var id in new[] { PrefabLibrary.BarbarianId, PrefabLibrary.DwarfId, PrefabLibrary.WizardId })
                Click(HeroPosition(id));
            Assert.Equal(3, camp.GetSelectedHeroCount());
            // Exceptions during the scene switch happen inside RunUntil, so only NoExceptions'
            // count check catches them.
            EngineLoop.RunUntil(() => SceneManager.GetSceneByName("Game").isLoaded, 600);
            NoExceptions();
            Assert.True(SceneManager.GetSceneByName("Game").isLoaded);
            Assert.False(SceneManager.GetSceneByName("HeroCamp").isLoaded);
            // SelectedStartingHeroes keeps the order in which the heroes were clicked.
            Assert.Equal(new[] { PrefabLibrary.BarbarianId, PrefabLibrary.DwarfId, PrefabLibrary.WizardId }, HeroCamp.SelectedStartingHeroes.Select(h => h.HeroData.Asset_Id));

            var path = PlayerProfile.GetDirectoryForProfiles("Profile0");
            // Deserializes the profile file written to disk, so the asserts below check persisted
            // data.
            var data = (PlayerProfile.ProfileData)AbstractStorage.Load(System.IO.File.ReadAllBytes(path));
            var barbarian = data.FindUnlockedHeroData(PrefabLibrary.BarbarianId);
            Output.WriteLine($"coins={data.CollectedCoins} unlockedEquipment={string.Join(",", data.UnlockedEquipments.Select(a => a.Id))} barbarian={barbarian.CustomName} equipment={string.Join(",", barbarian.Equipment.Select(a => a.Id))} lastMapQuest={data.LastSelectedWorldMapQuest.Id} progress={data.QuestProgressList.Count} neverElder={data.HasNeverPlayedAQuestFromElder}");
            Assert.Equal(7, data.CollectedCoins);
            Assert.Equal(new[] { CampScene.EquipmentIds[0] }, data.UnlockedEquipments);
            Assert.Equal(new[] { CampScene.EquipmentIds[0] }, barbarian.Equipment);
            Assert.Equal("Conan", barbarian.CustomName);
            // LastQuestId lives in the in-memory session, while LastSelectedWorldMapQuest is read
            // from the saved file.
            Assert.Equal(CampScene.QuestId, profile.ActiveProfile.Session.LastQuestId);
            Assert.Equal(CampScene.QuestId, data.LastSelectedWorldMapQuest);
            Assert.NotNull(data.QuestProgressList.Find(q => q.Asset_Id == CampScene.QuestId));
            // Accepting a quest from the elder clears this flag in the saved profile.
            Assert.False(data.HasNeverPlayedAQuestFromElder);
        }

        [Fact]
        public void TheShippedQuestStartsFromTheElder()
        {
            // The board holds the quest's and the camp's objects; the quest's creatures come back when the Game scene loads.
            CampScene.Register();
            QuestScene.RegisterScenes();
            GameObject template = null;
            GameObject[] heroes = null;
            // The board builder builds the quest board and stashes the creature template and hero
            // list from PrefabLibrary before the camp board is built. The game builder puts them
            // back before building the game.
            EngineLoop.SceneBuilders[SceneLoader.BoardScene] = scene =>
            {
                QuestScene.BuildBoard();
                (template, heroes) = (PrefabLibrary.Instance.CreatureTemplate, PrefabLibrary.Instance.AllAvailablePlayerCharacters);
                CampScene.Board();
            };
            EngineLoop.SceneBuilders[SceneLoader.GameScene] = scene =>
            {
                (PrefabLibrary.Instance.CreatureTemplate, PrefabLibrary.Instance.AllAvailablePlayerCharacters) = (template, heroes);
                QuestScene.BuildGame();
            };
            BootScene.Build(GameBoot.GameBootOptions.HeroCamp);
            Assert.True(EngineLoop.RunUntil(() => HeroCamp.Instance != null && HeroCamp.Instance.HasFinishLoading, 600));
            var elder = UIElderScreen.Instance;
            // Points the elder's first quest at the first quest of the database the boot
            // installed, so the quest it starts is that database's first level.
            elder.FirstQuest.QuestUniqueId = PlayerProfile.Instance.QuestDatabase_FullGame.QuestsInOrder[0].UniqueId;
            Click(GameObject.Find("ElderTrigger").transform.position);
            Run(60);
            elder.FirstQuest.OnPointerClick();
            CampScene.Press(CampScene.ElderAccept);
            Run(60);
            foreach (var id in new[] { PrefabLibrary.BarbarianId, PrefabLibrary.DwarfId, PrefabLibrary.WizardId })
                Click(HeroPosition(id));
            // Stops waiting as soon as any exception occurs, so a failure is reported without
            // running all 600 frames.
            EngineLoop.RunUntil(() => QuestScene.GameState == "Playing" || EngineLoop.ExceptionCount > 0, 600);
            NoExceptions();
            Assert.Equal("Playing", QuestScene.GameState);
            Assert.Equal("Test Quest", Steamworks.SteamFriends.GetFriendRichPresence(Steamworks.SteamUser.GetSteamID(), "score"));
        }

        [Fact]
        public void PartyTakesThreeHeroesAndAClickOnUIIsNotAWorldClick()
        {
            // Adds the knight as a fourth unlocked hero with its spawn animation already played.
            BootCamp(p => p.UnlockedHeroes.Add(new PlayerProfile.UnlockedCharacterData { Asset_Id = CampScene.KnightId, HasPlayedOnceSpawnAnimationOnUnlock = true }));
            var camp = HeroCamp.Instance;
            var events = UnityEngine.EventSystems.EventSystem.current;
            var knight = HeroPosition(CampScene.KnightId);

            // While the pointer is reported over a UI object, a click on a hero must not select
            // him.
            events.SetPointerOverGameObject(true);
            Click(HeroPosition(PrefabLibrary.DwarfId));
            Assert.Equal(0, camp.GetSelectedHeroCount());
            events.SetPointerOverGameObject(false);

            // A button pressed earlier stays selected; the camp still takes world clicks.
            CampScene.Press(new GameObject("PouchButton", typeof(RectTransform)).AddComponent<UnityEngine.UI.Button>());
            foreach (var id in new[] { PrefabLibrary.DwarfId, PrefabLibrary.WizardId, PrefabLibrary.BarbarianId })
                Click(HeroPosition(id));
            Assert.Equal(3, camp.GetSelectedHeroCount());
            // The first party slot must belong to the local user.
            Assert.Equal(Steamworks.SteamStandIn.LocalUser, HeroCamp.SelectedStartingHeroes[0].PlayerId);

            // The party is already full with three heroes, so the knight is refused and the UI
            // error clip plays.
            Click(knight);
            Assert.False(camp.IsHeroSelected(CampScene.KnightId));
            Assert.Same(AudioFiles.Instance.UIErrorClip[0], AudioManager.Instance.OneOffSource.LastPlayedClip);

            // Without a chosen quest nothing starts; a second click takes a hero back to his spot.
            Run(120);
            Assert.True(SceneManager.GetSceneByName("HeroCamp").isLoaded);
            // Trace: the order was dwarf, wizard, barbarian, so the wizard holds slot 1. Clicking
            // him again empties that slot without shifting the barbarian down, leaving a count of
            // 2 and a null at index 1, and the wizard walks back to DefaultPositions[2].
            Click(HeroPosition(PrefabLibrary.WizardId));
            Assert.Equal(2, camp.GetSelectedHeroCount());
            Assert.Null(HeroCamp.SelectedStartingHeroes[1]);
            Assert.Equal(camp.DefaultPositions[2].position, HeroPosition(PrefabLibrary.WizardId));
            NoExceptions();
        }

        [Fact]
        public void ElderRevealsReachableQuestsAndKeepsTheModifier()
        {
            var profile = BootCamp();
            var elder = UIElderScreen.Instance;
            // The second world-map marker. With no quest completed it stays hidden, and clicking
            // it opens no quest info.
            var next = elder.Root_WorldMap.GetChild(1).GetComponent<UIWorldMapPosition>();
            Click(GameObject.Find("ElderTrigger").transform.position);
            Run(60);
            Assert.True(elder.FirstQuest.IsRevealed);
            Assert.False(next.IsRevealed);
            next.OnPointerClick();
            Assert.False(elder.Screen_QuestInfo.activeSelf);

            elder.Show_QuestModifiersScreen();
            var modifier = elder.Screen_QuestModifiers.GetComponentInChildren<UIQuestModifier>();
            // Sets the slider to 3. The saved profile must then hold 3 as
            // HeroStartingHealthModifier.
            modifier.ActiveSlider.value = 3;
            // The first back step leaves the modifiers screen and the second closes the elder.
            elder.Show_PreviousScreen();
            elder.Show_PreviousScreen();
            Run(60);
            Assert.False(elder.IsVisible());

            // Once the first quest is won, the connected one shows and can be taken.
            profile.ActiveProfile.AddNewQuestProgress(Quest).CompletedAttempts = 1;
            Click(GameObject.Find("ElderTrigger").transform.position);
            Run(60);
            Assert.True(next.IsRevealed);
            next.OnPointerClick();
            CampScene.Press(CampScene.ElderAccept);
            Run(60);
            NoExceptions();
            Assert.Equal(CampScene.NextQuestId, profile.ActiveProfile.Session.LastQuestId);
            // Two entries: the one added above for the first quest and the one added when the next
            // quest is accepted.
            Assert.Equal(2, profile.ActiveProfile.QuestProgressList.Count);

            var data = (PlayerProfile.ProfileData)AbstractStorage.Load(System.IO.File.ReadAllBytes(PlayerProfile.GetDirectoryForProfiles("Profile0")));
            Assert.Equal(3, data.QuestModifiers.HeroStartingHealthModifier);
            Assert.Equal(CampScene.NextQuestId, data.LastSelectedWorldMapQuest);
        }
    }
}
