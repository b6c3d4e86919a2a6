using D_I_V_I_N_E;
using UnityEngine;

namespace GameTests.Support
{
    /// <summary>The hero camp booted for a lobby test (as CampTests boots it), and a world click on a hero.</summary>
    public static class LobbyCamp
    {
        public static void BootCamp()
        {
            CampScene.Register();
            BootScene.Build(GameBoot.GameBootOptions.HeroCamp);
            var profile = PlayerProfile.Instance;
            EngineLoop.RunUntil(() => profile.ActiveProfile != null, 100);
            var database = ScriptableObject.CreateInstance<QuestDatabase>();
            database.QuestsInOrder = new[]
            {
                new QuestDatabase.LevelData { Name = "Cave", LocalizationKeyword = "Cave", NumberOfNotes = 1, AssetRef = new TextAsset(new byte[] { 1 }), UniqueId = CampScene.QuestId },
            };
            profile.QuestDatabase_FullGame = database;
            EngineLoop.RunUntil(() => HeroCamp.Instance != null && HeroCamp.Instance.HasFinishLoading, 600);
        }

        /// <summary>A left click on the hero with this id, as the camp's mouse input reads it.</summary>
        public static void ClickHero(AssetId id)
        {
            var world = HeroCamp.Instance.GetHeroWithId(id).transform.position;
            Input.SetMousePosition(WorldCameraManager.Instance.CameraRef.WorldToScreenPoint(world));
            EngineLoop.RunFrames(1);
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.RunFrames(1);
            Input.SetKey(KeyCode.Mouse0, false);
            EngineLoop.RunFrames(1);
        }
    }
}
