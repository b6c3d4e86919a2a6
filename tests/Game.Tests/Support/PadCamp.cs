// Builders for the camp's gamepad path and the board's LevelUp marker: the camp scene with its
// HeroCampGamepadInput (hand, board edges, prompt text) and the LevelUp map-object prefab.
using TMPro;
using UnityEngine;
using static GameTests.Support.CampWiring;

namespace GameTests.Support
{
    public static class PadCamp
    {
        public static readonly AssetId LevelUpId = new AssetId(900000000000000201);

        /// <summary>The camp scenes as CampScene builds them, plus the gamepad driver the "HeroCamp" scene holds.</summary>
        public static void RegisterPadCamp()
        {
            CampScene.Register();
            EngineLoop.SceneBuilders["HeroCamp"] = scene =>
            {
                var root = new GameObject("HeroCampGamepadInput");
                root.SetActive(false);
                var pad = root.AddComponent<HeroCampGamepadInput>();
                pad.HandIndicator = Child(root.transform, "Hand").transform;
                pad.HandIndicator.position = new Vector3(-10, 0, 0);
                pad.HerocampGamepadPrompts = Child(root.transform, "Prompts").AddComponent<TextMeshProUGUI>();
                // Counter-clockwise, as Map.ClampInsideEdges expects.
                var corners = new[] { new Vector3(-50, -40, 0), new Vector3(60, -40, 0), new Vector3(60, 80, 0), new Vector3(-50, 80, 0) };
                pad.BoardEdgesInOrder = new Transform[corners.Length];
                for (int i = 0; i < corners.Length; i++)
                {
                    pad.BoardEdgesInOrder[i] = Child(root.transform, "Edge" + i).transform;
                    pad.BoardEdgesInOrder[i].position = corners[i];
                }
                pad.ObjectsToHide = new GameObject[0];
                pad.ObjectsToShow = new GameObject[0];
                var controls = Child(root.transform, "UIControlsScreen");
                var cs = Add<UIControlsScreen>(controls);
                cs.RootScreen.AddComponent<UIScreenFader>();
                cs.RootScreen.SetActive(false);
                root.SetActive(true);
                // The shop prefabs' card containers hold three pad selectors (slot, locked, unlocked);
                // CampScene makes none, so the pad choice waits until they are added.
                var boot = D_I_V_I_N_E.GameBoot.Instance;
                var choice = boot.PcInputPreference;
                boot.PcInputPreference = D_I_V_I_N_E.GameBoot.PcUserInputPreference.NoDecision;
                CampScene.Camp();
                foreach (var container in Object.FindObjectsOfType<UICardContainer>(true))
                {
                    container.GamepadSelectors = new UIGamepadSelector[3];
                    for (int i = 0; i < 3; i++)
                        container.GamepadSelectors[i] = Add<UIGamepadSelector>(Child(container.transform, "PadSelector" + i));
                }
                boot.PcInputPreference = choice;
                // The elder prefab's two pad prompts (accept; difficulty or back).
                var prompts = UIElderScreen.Instance.Root_GamepadPrompts;
                for (int i = 0; i < 2; i++)
                    Child(prompts, "Prompt" + i).AddComponent<TextMeshProUGUI>();
            };
        }

        /// <summary>Adds the LevelUp marker prefab to the library the next board builds.</summary>
        public static void RegisterLevelUp()
        {
            QuestScene.ExtraPrefabs.Clear();
            var go = Board.MapPrefab("LevelUp", LevelUpId, PrefabLibraryGroup.Triggers);
            go.AddComponent<LevelUp>();
            QuestScene.ExtraPrefabs.Add(go);
        }
    }
}
