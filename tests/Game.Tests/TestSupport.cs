using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
    /// <summary>Each test starts on a clean stand-in engine, with its data and documents folders in a new temp folder.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string Root;

        protected EngineTest()
        {
            Root = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            Directory.CreateDirectory(Path.Combine(Root, "home", "Documents"));
            EngineLoop.Reset();
            // The game's own statics live as long as the process: start each test as a fresh launch would.
            PlayerProfile.ActiveLevelCreatorName = null;
            PlayerProfile.ActiveLevelBytes = null;
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.MainMenu;
            HeroCamp.SelectedStartingHeroes = new HeroCamp.StartingHeroData[3];
            HeroCamp.IsVictoriousFromGulak = false;
            IntroManager.DisplayMode = IntroManager.DisplayType.Intro;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
