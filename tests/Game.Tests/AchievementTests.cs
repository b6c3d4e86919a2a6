using D_I_V_I_N_E;
using GameTests.Support;
using Steamworks;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>Achievements unlock once through SteamAchievements; rich presence keys are set.</summary>
    public class AchievementTests : EngineTest
    {
        private static bool OnSteam(Achievement id)
        {
            SteamUserStats.GetAchievement(id.ToString(), out bool achieved);
            return achieved;
        }

        private static void Boot()
        {
            SteamStandIn.Reset();
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            // Waits up to 200 frames for the SteamAchievements singleton, then two more frames so
            // it finishes starting before the test wires its objects.
            Assert.True(EngineLoop.RunUntil(() => SteamAchievements.Instance != null, 200));
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void PouchAchievementUnlocksOnceAfterTheNextCheck()
        {
            Boot();
            var go = new GameObject("Pouch");
            // The pouch stays inactive while its fields are set, so its Awake and OnEnable only
            // run once it is wired.
            go.SetActive(false);
            var pouch = CampWiring.Add<Pouch>(go);
            pouch.UIRoot.AddComponent<UIScreenFader>();
            pouch.SecondaryCam.targetTexture = new RenderTexture(256, 256, 0);
            pouch.ReplacedCoinsCount = 10;
            go.SetActive(true);
            var manager = new GameObject("AchievementManager").AddComponent<AchievementManager>();

            // At 30 frames the coin count is already set but not yet reported; by 70 frames it is.
            // The unlock therefore waits for a check that falls between those frames.
            EngineLoop.RunFrames(30);
            Assert.False(OnSteam(Achievement.ClickXCoinsInPouch));
            EngineLoop.RunFrames(40);
            Assert.True(OnSteam(Achievement.ClickXCoinsInPouch));
            Assert.Equal(new[] { Achievement.ClickXCoinsInPouch }, manager.UnlockedAchievements);

            // Sent once per session: cleared on Steam, it is not sent again.
            SteamUserStats.ClearAchievement(Achievement.ClickXCoinsInPouch.ToString());
            // 150 more frames give later checks the chance to resend the achievement; it must stay
            // cleared.
            EngineLoop.RunFrames(150);
            Assert.False(OnSteam(Achievement.ClickXCoinsInPouch));
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }

        [Fact]
        public void PresenceSetsDisplayAndScore()
        {
            Boot();
            var presence = new GameObject("RichPresenceManager").AddComponent<RichPresenceManager>();
            var me = SteamStandIn.LocalUser;

            // The presence id is sent as "#" plus its name under steam_display, and the extra
            // argument goes under score.
            presence.SetPresence(PresenceId.Quest, "Crypt");
            Assert.Equal("#Quest", SteamFriends.GetFriendRichPresence(me, "steam_display"));
            Assert.Equal("Crypt", SteamFriends.GetFriendRichPresence(me, "score"));

            presence.SetPresence(PresenceId.HeroCamp);
            Assert.Equal("#HeroCamp", SteamFriends.GetFriendRichPresence(me, "steam_display"));
        }
    }
}
