using System.Linq;
using D_I_V_I_N_E;
using Game.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class CampTests : EngineTest
    {
        private readonly ITestOutputHelper Output;

        public CampTests(ITestOutputHelper output)
        {
            Output = output;
        }

        internal static QuestDatabase.LevelData Quest;

        /// <summary>Boots "host -- HeroCamp" with the camp scenes built, and waits until the heroes stand in the camp.</summary>
        internal static PlayerProfile BootCamp(int coins = 0)
        {
            CampScene.Register();
            BootScene.Build(GameBoot.GameBootOptions.HeroCamp);
            First = null;
            var profile = PlayerProfile.Instance;
            var database = ScriptableObject.CreateInstance<QuestDatabase>();
            Quest = new QuestDatabase.LevelData { Name = "Cave", LocalizationKeyword = "Cave", NumberOfNotes = 1, AssetRef = new TextAsset(new byte[] { 1, 2, 3 }), UniqueId = new AssetId(77) };
            database.QuestsInOrder = new[] { Quest };
            profile.QuestDatabase_FullGame = database;
            for (int i = 0; i < 600 && !(HeroCamp.Instance != null && HeroCamp.Instance.HasFinishLoading); i++)
                Run(1);
            return profile;
        }

        internal static System.Exception First;

        internal static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Frame();
                if (First == null && EngineLoop.ExceptionCount > 0)
                    First = EngineLoop.LastException;
            }
        }

        private void NoExceptions()
        {
            if (First != null)
                Output.WriteLine(First.ToString());
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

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
            Assert.Equal(4, camp.SpawnedHeroes.Count);
            Assert.Equal(3, camp.SpawnedHeroes.Count(h => h.activeSelf));

            // Blacksmith: open it with a click, pick the helmet for the barbarian's first slot.
            for (int i = 0; i < 4; i++)
                profile.ActiveProfile.QuestProgressList.Add(new PlayerProfile.QuestProgressData { CompletedAttempts = 1 });
            profile.ModifyCollectedCoins(12);
            Pouch.Instance.AddCoins(12);
            var pos = GameObject.Find("BlacksmithTrigger").transform.position;
            var camRef = WorldCameraManager.Instance.CameraRef;
            Output.WriteLine($"mouse={UnityEngine.InputSystem.Mouse.current} cam={camRef.transform.position} screen={camRef.WorldToScreenPoint(pos)} hits={Physics.RaycastAll(camRef.ScreenPointToRay(camRef.WorldToScreenPoint(pos))).Length} overUI={Helper.IsMouseOverUI()} anyUI={Helper.IsAnyUIScreenActive()}");
            Click(pos);
            var shop = UIBlacksmithScreen.Instance.ShopHandler;
            Assert.True(UIBlacksmithScreen.Instance.IsVisible());
            Run(60);
            shop.Show_CardsScreen(0);
            var helmet = shop.Root_Cards.GetChild(0).GetComponent<UICardContainer>();
            Assert.Equal(CampScene.EquipmentIds[0], helmet.StoredCardId);
            helmet.Card.OnClicked(helmet.Card);
            Run(60);
            UIUnlockCardScreen.Instance.Hide();
            Run(60);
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
            elder.AcceptSelectedQuest();
            Run(60);
            Assert.False(elder.IsVisible());
            Assert.Same(Quest.AssetRef.bytes, PlayerProfile.ActiveLevelBytes);
            NoExceptions();

            // Three heroes by left click; the quest starts.
            foreach (var id in new[] { PrefabLibrary.BarbarianId, PrefabLibrary.DwarfId, PrefabLibrary.WizardId })
                Click(HeroPosition(id));
            Assert.Equal(3, camp.GetSelectedHeroCount());
            EngineLoop.RunUntil(() => SceneManager.GetSceneByName("Game").isLoaded, 600);
            NoExceptions();
            Assert.True(SceneManager.GetSceneByName("Game").isLoaded);
            Assert.False(SceneManager.GetSceneByName("HeroCamp").isLoaded);
            Assert.Equal(new[] { PrefabLibrary.BarbarianId, PrefabLibrary.DwarfId, PrefabLibrary.WizardId }, HeroCamp.SelectedStartingHeroes.Select(h => h.HeroData.Asset_Id));

            var path = PlayerProfile.GetDirectoryForProfiles("Profile0");
            var data = (PlayerProfile.ProfileData)AbstractStorage.Load(System.IO.File.ReadAllBytes(path));
            var barbarian = data.FindUnlockedHeroData(PrefabLibrary.BarbarianId);
            Output.WriteLine($"coins={data.CollectedCoins} unlockedEquipment={string.Join(",", data.UnlockedEquipments.Select(a => a.Id))} barbarian={barbarian.CustomName} equipment={string.Join(",", barbarian.Equipment.Select(a => a.Id))} lastQuest={data.Session.LastQuestId.Id} progress={data.QuestProgressList.Count} neverElder={data.HasNeverPlayedAQuestFromElder}");
            Assert.Equal(7, data.CollectedCoins);
            Assert.Equal(new[] { CampScene.EquipmentIds[0] }, data.UnlockedEquipments);
            Assert.Equal(new[] { CampScene.EquipmentIds[0] }, barbarian.Equipment);
            Assert.Equal("Conan", barbarian.CustomName);
            Assert.Equal(CampScene.QuestId, data.Session.LastQuestId);
            Assert.NotNull(data.QuestProgressList.Find(q => q.Asset_Id == CampScene.QuestId));
            Assert.False(data.HasNeverPlayedAQuestFromElder);
        }
    }
}
