// The quest on a gamepad: QuestScene's Game scene plus what its gamepad play reads there: GameGamepadInput (the
// multiplayer pick screen hidden, three selectors), the walk path, the area markers, and the controls and
// choose-card screens.
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using D_I_V_I_N_E;
using TMPro;
using UnityEngine;

namespace GameTests
{
    public static class PadQuest
    {
        /// <summary>QuestScene.BootQuest with the gamepad chosen as the PC input and the Game scene's gamepad objects.</summary>
        public static bool Boot(QuestLevel level)
        {
            Resources.Register(GameData.TestQuestLevel, new TextAsset(level.Bytes()));
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.MainMenu;
            HeroCamp.IsVictoriousFromGulak = false;
            QuestScene.RegisterScenes();
            // The heroes' skins carry the end-turn card, as the game's hero prefabs do; the card is an attack card, so
            // playing it spends the hero's action (as PowerCases has it).
            EngineLoop.SceneBuilders[SceneLoader.BoardScene] = scene =>
            {
                QuestScene.BuildBoard();
                PrefabLibrary.Instance.SkipTurnPowerPrefab = Creatures.Power<SkipTurnPower>("SkipTurn", CardGroupId.AttackCard, PowerTargetAcquireId.None, PowerCastingTypeId.NoTarget);
                foreach (var hero in PrefabLibrary.Instance.AllAvailablePlayerCharacters)
                    hero.GetComponent<CreatureClothes>().AutoAddEndTurnCard = true;
            };
            EngineLoop.SceneBuilders[SceneLoader.GameScene] = scene => { QuestScene.BuildGame(); BuildPadObjects(); };
            var boot = BootScene.Build(GameBoot.GameBootOptions.TestQuest);
            boot.PcInputPreference = GameBoot.PcUserInputPreference.UseGamepad;
            var database = PlayerProfile.Instance.QuestDatabase_FullGame;
            database.TutorialMap = new QuestDatabase.LevelData { UniqueId = new AssetId(999) };
            return EngineLoop.RunUntil(() => EngineLoop.ExceptionCount > 0 || QuestScene.GameState == "Playing", 600) && EngineLoop.ExceptionCount == 0;
        }

        private static void BuildPadObjects()
        {
            var objects = new List<GameObject>();
            var input = QuestScene.AutoWire(Inactive("GameGamepadInput", objects).AddComponent<GameGamepadInput>());
            input.Root.AddComponent<UIScreenFader>();
            input.Root.SetActive(false);
            input.Title = Text(input.Root, "Title");
            input.GamepadHelper = Text(input.Root, "GamepadHelper");
            for (int i = 0; i < 3; i++)
                input.Selectors.Add(new GameGamepadInput.MultiplayerUISelector { Selector = Board.Child(input.Root, "Selector" + i).AddComponent<RectTransform>(), MyIndex = i });

            var walk = QuestScene.AutoWire(Inactive("WalkPath", objects).AddComponent<WalkPath>());
            for (int i = 0; i < 40; i++)
                Board.Child(walk.DotsMarkRoot, "Dot" + i).SetActive(false);

            // The area markers PlayerInput clears when no power is aimed.
            var marker = EngineLoop.CreatePrefab("AreaIndicator");
            for (int i = 0; i < 4; i++)
                Board.Child(marker, "Side" + i).AddComponent<SpriteRenderer>();
            Inactive("AreaEffectManager", objects).AddComponent<AreaEffectManager>().AreaIndicatorPrefab = marker;

            var controls = Inactive("UIControlsScreen", new List<GameObject>()).AddComponent<UIControlsScreen>();
            controls.RootScreen = Board.Child(controls.gameObject, "RootScreen");
            controls.RootScreen.SetActive(false);
            SingletonMonoBehaviour<UIControlsScreen>.Instance = controls;
            var choose = Inactive("UIChooseCardScreen", new List<GameObject>()).AddComponent<UIChooseCardScreen>();
            choose.Root = Board.Child(choose.gameObject, "Root");
            choose.Root.SetActive(false);
            SingletonMonoBehaviour<UIChooseCardScreen>.Instance = choose;
            // The hero and monster screens' gamepad lists, empty as the scene's serialized arrays.
            UIHeroScreen.Instance.ObjectsToHideForGamepad = UIHeroScreen.Instance.ObjectsToShowForGamepad = new GameObject[0];
            UIMonsterScreen.Instance.ObjectsToHideForGamepad = UIMonsterScreen.Instance.ObjectsToShowForGamepad = new GameObject[0];
            // The pouch is a screen the triggers open; the scene holds it closed.
            Pouch.Instance.UIRoot.SetActive(false);

            foreach (var go in objects)
                go.SetActive(true);
        }

        private static LocalizeTextTMP Text(GameObject parent, string name)
        {
            var go = Board.Child(parent, name);
            go.AddComponent<TextMeshProUGUI>();
            return go.AddComponent<LocalizeTextTMP>();
        }

        private static GameObject Inactive(string name, List<GameObject> objects)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            objects.Add(go);
            return go;
        }
    }
}
