/*
 * Builds the multiplayer lobby, invitation, match and workshop screens as object trees that tests
 * can drive, with each field set the way the scene components read it. Each builder makes its root
 * inactive through Inactive, adds the component and its children while the root is off, and turns
 * the root on as its last step, so the components wake with every field already set. Child makes
 * RectTransform children and sets each child's own active flag; its generic overload returns the
 * added component. EditWorlds and Browser set their tile grids by hand and pass the remaining
 * references to CampWiring.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameTests.Support
{
    /// <summary>The Steam screens as the menu, hero camp and game scenes hold them, with their inspector values.</summary>
    public static class SteamScenes
    {
        /// <summary>
        /// The RectTransform is created along with the object because the UI components added later
        /// need one. The active flag is set on the child itself, so a child made with active false
        /// stays hidden when its parent is turned on.
        /// </summary>
        public static GameObject Child(Transform parent, string name, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// This returns the added component, not the GameObject; callers that need the object use
        /// the component's gameObject.
        /// </summary>
        public static T Child<T>(Transform parent, string name, bool active = true) where T : Component
        {
            return Child(parent, name, active).AddComponent<T>();
        }

        /// <summary>
        /// Roots have a plain Transform and start off, so nothing added to them runs Awake until
        /// their builder turns them on.
        /// </summary>
        private static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>The multiplayer lobby screen (hidden until Show) with its three slots.</summary>
        public static UISteamLobby Lobby()
        {
            var go = Inactive("UISteamLobby");
            var lobby = go.AddComponent<UISteamLobby>();
            lobby.MultiplayerLobbyRoot = Child(go.transform, "LobbyRoot");
            // The fader sits on the root that Show later reveals.
            lobby.MultiplayerLobbyRoot.AddComponent<UIScreenFader>();
            var root = lobby.MultiplayerLobbyRoot.transform;
            // NoLobby starts on and InLobby starts off, so the screen opens in its not-in-a-lobby
            // state.
            lobby.LobbyScreen_NoLobby = Child(root, "NoLobby");
            lobby.LobbyScreen_InLobby = Child(root, "InLobby", false);
            lobby.CloseLobbyButton = Child(lobby.LobbyScreen_InLobby.transform, "Close");
            lobby.CloseLobbyButton.AddComponent<Button>();
            lobby.InviteLobbyButton = Child(lobby.LobbyScreen_InLobby.transform, "Invite");
            lobby.InviteLobbyButton.AddComponent<Button>().interactable = false;
            lobby.ChatHistoryText = Child<TextMeshProUGUI>(lobby.LobbyScreen_InLobby.transform, "ChatHistory");
            lobby.ChatHistoryInputText = Child(lobby.LobbyScreen_InLobby.transform, "ChatInput");
            lobby.ChatHistoryInputText.AddComponent<TMP_InputField>();
            // The array length and the loop count are both 3, and each slot's SlotIndex equals its
            // index in the array, from 0 to 2.
            lobby.LobbySlots = new UISteamLobbySlot[3];
            for (int i = 0; i < 3; i++)
            {
                var slot = Child<UISteamLobbySlot>(lobby.LobbyScreen_InLobby.transform, "Slot" + i);
                slot.SlotIndex = i;
                // The kick button and the avatar start hidden; the ready button and the name start
                // shown.
                slot.KickButton = Child(slot.transform, "Kick", false);
                slot.KickButton.AddComponent<Button>();
                slot.ReadyButton = Child(slot.transform, "Ready");
                slot.ReadyButton.AddComponent<Button>();
                // Nothing keeps a reference to this label; it exists only as a child under the
                // ready button.
                Child<TextMeshProUGUI>(slot.ReadyButton.transform, "Label");
                slot.Title = Child<TextMeshProUGUI>(slot.transform, "Name");
                slot.Icon = Child<RawImage>(slot.transform, "Avatar", false);
                lobby.LobbySlots[i] = slot;
            }
            // The lobby root is turned off before the screen object is turned on, so the lobby
            // component wakes with its root already hidden.
            lobby.MultiplayerLobbyRoot.SetActive(false);
            go.SetActive(true);
            return lobby;
        }

        public static UIInvitationScreen Invitation()
        {
            var go = Inactive("UIInvitationScreen");
            var screen = go.AddComponent<UIInvitationScreen>();
            // The invitation's fader root starts hidden, and its title and avatar sit beneath it.
            screen.Root = Child<UIScreenFader>(go.transform, "Root", false);
            screen.Title = Child<TextMeshProUGUI>(screen.Root.transform, "Title");
            screen.Icon = Child<RawImage>(screen.Root.transform, "Avatar");
            go.SetActive(true);
            return screen;
        }

        /// <summary>The quest scene's Game (players 1-3 and the dungeon master, in Id order; cursors and the idle dungeon
        /// master off), loaded and waiting for the other members, and MultiplayerMatch. Returns the players.</summary>
        public static Player[] Match()
        {
            // PreviousScene is a game static that outlives EngineLoop.Reset (a camp test leaves HeroCamp): start fresh.
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.MainMenu;
            var go = Inactive("Game");
            var game = go.AddComponent<Game>();
            // Slots 0 to 2 hold the human players with ids (PlayerId)0 to 2, and slot 3 holds the
            // dungeon master, so Players is in id order.
            var players = new Player[4];
            for (int i = 0; i < 3; i++)
            {
                var human = Child<HumanPlayer>(go.transform, "Player" + (i + 1));
                human.Id = (PlayerId)i;
                human.Cursor = Child<InGameCursor>(human.transform, "Cursor", false);
                players[i] = human;
            }
            players[3] = Child<DungeonMaster>(go.transform, "DungeonMaster", false);
            players[3].Id = PlayerId.ComputerDungeonMaster;
            game.Players = players;
            // The state is set before the object is turned on, so Game and MultiplayerMatch wake
            // in the loading-wait state.
            game.State = Game.GameStateId.WaitingForAllPlayersToCompleteLoading;
            go.AddComponent<MultiplayerMatch>();
            go.SetActive(true);
            return players;
        }

        /// <summary>The visibility dropdown in ERemoteStoragePublishedFileVisibility order.</summary>
        private static TMP_Dropdown Visibility(Transform parent)
        {
            var dropdown = Child<TMP_Dropdown>(parent, "Visibility");
            // Option index 0 is Public, 1 is Friends and 2 is Private, so the selected index can
            // be read as a visibility value.
            dropdown.options = new List<TMP_Dropdown.OptionData>
            {
                new TMP_Dropdown.OptionData("Public"), new TMP_Dropdown.OptionData("Friends"), new TMP_Dropdown.OptionData("Private"),
            };
            return dropdown;
        }

        /// <summary>SteamworksManager and the "my worlds" screen (hidden), with a grid of world tiles; other references as CampWiring fills them.</summary>
        public static UISteamworksEditWorlds EditWorlds(int tiles = 3)
        {
            var go = Inactive("Steamworks");
            go.AddComponent<SteamworksManager>();
            var ui = go.AddComponent<UISteamworksEditWorlds>();
            ui.RootUI = Child(go.transform, "Root", false);
            ui.MyWorldsGridLayout = Child(ui.RootUI.transform, "Grid");
            // With tiles set to 0 the grid stays empty; each tile starts hidden and gets only its
            // name text.
            for (int i = 0; i < tiles; i++)
            {
                var tile = Child<SteamPublishedEditorMap>(ui.MyWorldsGridLayout.transform, "World" + i, false);
                tile.MapNameRef = Child<TextMeshProUGUI>(tile.transform, "Name");
            }
            ui.MapVisibilityUI = Visibility(ui.RootUI.transform);
            // Fill runs while the root is still off, after the grid and the dropdown are assigned.
            CampWiring.Fill(ui);
            go.SetActive(true);
            return ui;
        }

        /// <summary>SteamworksBrowser and the workshop browser (hidden), with world tiles under Subscreen_AllWorlds and the
        /// download button's label as its second child; other references as CampWiring fills them.</summary>
        public static UISteamworksBrowser Browser(int tiles = 3)
        {
            var go = Inactive("SteamworksBrowser");
            go.AddComponent<SteamworksBrowser>();
            var ui = go.AddComponent<UISteamworksBrowser>();
            ui.BrowserRoot = Child(go.transform, "Root", false);
            ui.Subscreen_AllWorlds = Child(ui.BrowserRoot.transform, "AllWorlds");
            for (int i = 0; i < tiles; i++)
            {
                // Each tile starts hidden, and CampWiring sets its references.
                var tile = Child<UIPlayLevel>(ui.Subscreen_AllWorlds.transform, "World" + i, false);
                CampWiring.Fill(tile);
            }
            ui.ViewWorldScreenUI = Child(ui.BrowserRoot.transform, "ViewWorld", false);
            ui.ViewWorld_DownloadButton = Child(ui.ViewWorldScreenUI.transform, "Download");
            // The icon is created before the label, so the label ends up as the download button's
            // second child; reversing the two lines would move it.
            Child(ui.ViewWorld_DownloadButton.transform, "Icon");
            CampWiring.Add(Child(ui.ViewWorld_DownloadButton.transform, "Label"), typeof(Assets.SimpleLocalization.Scripts.LocalizeTextTMP));
            CampWiring.Fill(ui);
            go.SetActive(true);
            return ui;
        }
    }
}
