using GameTests.Support;
using Steamworks;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>The host's hero pick travels to the other lobby member. The stand-in holds the friend; while it acts
    /// as the friend, this game is the friend's client and takes the friend's Steam callbacks.</summary>
    public class LobbyHeroPickTests : EngineTest
    {
        private static readonly CSteamID Friend = new CSteamID(76561197960287931ul);

        [Fact]
        public void HostsHeroPickReachesTheMemberThroughChatAndLobbyData()
        {
            SteamStandIn.Reset();
            SteamStandIn.AddRemoteUser(Friend.m_SteamID, "Friend");
            var me = SteamStandIn.LocalUser;
            LobbyCamp.BootCamp();
            UISteamLobby.Instance.OnCreateLobby();
            EngineLoop.RunFrames(3);
            var lobbyId = SteamLobby.Instance.myLobbyId;
            SteamStandIn.ActAs(Friend);
            SteamMatchmaking.JoinLobby(lobbyId);
            SteamStandIn.ActAs(me);
            EngineLoop.RunFrames(3);
            Assert.Equal(2, UISteamLobby.Instance.GetTotalPlayers());

            // The host clicks the dwarf: a PlayerRequestHero chat entry, which the host (owner) turns into lobby data.
            LobbyCamp.ClickHero(PrefabLibrary.DwarfId);
            EngineLoop.RunFrames(3);
            Assert.Equal(PrefabLibrary.DwarfId, HeroCamp.SelectedStartingHeroes[0].HeroData.Asset_Id);

            // The friend's client: the chat entry it reads, and the lobby data it reads.
            SteamStandIn.ActAs(Friend);
            string sent = null;
            for (int i = 0; SteamLobby.Instance.GetChat((uint)i, out var sender, out var text, out var id, out _); i++)
                if (id == SteamLobbyMessageId.PlayerRequestHero && sender == me)
                    sent = text;
            string data = SteamMatchmaking.GetLobbyData(lobbyId, UISteamLobby.MetaData_SelectedHero[0]);
            SteamStandIn.ActAs(me);
            Assert.Equal(sent, data);
            var hero = JsonUtility.FromJson<SteamLobbyCharacter>(data);
            Assert.Equal(me.m_SteamID, hero.SteamPlayerId);
            Assert.Equal(PrefabLibrary.DwarfId.Id, hero.HeroAssetId);
            Assert.Equal(PrefabLibrary.DwarfId, hero.UnlockedHeroData.Asset_Id);

            // The friend's camp starts with no party; its lobby-data update puts the host's dwarf in slot 0.
            HeroCamp.Instance.RemoveSelectedHero(0);
            SteamStandIn.ActAs(Friend);
            EngineLoop.RunFrames(3);
            SteamStandIn.ActAs(me);
            var slot = HeroCamp.SelectedStartingHeroes[0];
            Assert.Equal(PrefabLibrary.DwarfId, slot.HeroData.Asset_Id);
            Assert.Equal(me, slot.PlayerId);
            Assert.Equal(HeroCamp.Instance.SelectHeroPositions[0].position, HeroCamp.Instance.GetHeroWithId(PrefabLibrary.DwarfId).transform.position);
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }
    }
}
