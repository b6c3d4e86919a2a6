/*
 * Runs the Steam multiplayer lobby menu. Start subscribes to SteamLobby events and turns incoming
 * lobby chat entries into actions: chat text, quest and hero requests, kicks, abandon, disband and
 * game start. The event handlers only raise counters, and Update compares each counter with its
 * last-seen copy, so slot rebuilds and lobby data reads run inside the frame loop, once per pass
 * at most. The lobby owner decides hero picks. Players send PlayerRequestHero messages holding a
 * JSON SteamLobbyCharacter, the owner checks them against HeroCamp.SelectedStartingHeroes and
 * writes the result to the GlobalSelectedHero lobby keys, and the other members rebuild their
 * selection from those keys in RefreshLobbyData. Quest index and seed are shared through lobby
 * data in the same way.
 */
using DarkTonic.MasterAudio;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISteamLobby : SingletonMonoBehaviour<UISteamLobby>
{
    /// <summary>
    /// Scans the process arguments for a "+connect_lobby &lt;id&gt;" pair and opens the invitation
    /// screen for that lobby. For example, with args ["game.exe", "+connect_lobby", "123"], index 1
    /// matches, index 2 is parsed to 123 and handed on. A trailing "+connect_lobby" with no value
    /// fails the bounds check and is ignored, and a non-numeric value fails TryParse and is
    /// skipped.
    /// </summary>
    void CheckStartupArguments()
    {
        ProccessedCommandLineArgs = true;
        string[] CommandLineArgs = System.Environment.GetCommandLineArgs();

        for (int i = 0; i < CommandLineArgs.Length; i++)
        {
            // Check if we should join a lobby from launch args
            if (CommandLineArgs[i] == "+connect_lobby" && (i + 1) < CommandLineArgs.Length)
            {
                // Stepping past the value also keeps the loop from testing the id itself as a
                // flag.
                i++; // Move to the lobbyid value
                if (ulong.TryParse(CommandLineArgs[i], out ulong _LobbyId))
                {
                    // The local user's own id is passed as the requester, because the command line
                    // names only a lobby and no inviting friend.
                    OnFriendRequestedYouToJoinHisHerLobby(SteamUser.GetSteamID(), _LobbyId);
                }
            }
        }
    }

    /// <summary>
    /// Only schedules the work: Update calls RefreshLobbyData on a later pass, once any HeroCamp
    /// has finished loading.
    /// </summary>
    public void ManualRefreshData()
    {
        RequiresRefreshAllLobbyDataCounter++;
    }


    /// <summary>
    /// Placeholder payload for messages that carry no text, such as Kick and DisbandLobby.
    /// </summary>
    public const string SteamNullString = "0";

    // UI objects
    public GameObject MultiplayerLobbyRoot;
    public GameObject CloseLobbyButton;
    public GameObject InviteLobbyButton;
    /// <summary>
    /// RefreshAllSlots binds lobby member n, in Steam's member order, to LobbySlots[n].
    /// </summary>
    public UISteamLobbySlot[] LobbySlots;

    public TextMeshProUGUI ChatHistoryText;
    public GameObject ChatHistoryInputText;

    public GameObject LobbyScreen_NoLobby;
    public GameObject LobbyScreen_InLobby;

    /// <summary>
    /// Keep track of cout members
    /// </summary>
    [System.NonSerialized]
    List<CSteamID> LobbyMembers = new List<CSteamID>();

    /// <summary>
    /// Static, so it outlives any single instance of this component; CheckStartupArguments sets it.
    /// </summary>
    static bool ProccessedCommandLineArgs;

    // Counter used to tell object that there's a new flag
    uint RequiresRefreshAllSlotsCounter = 0;
    /// <summary>
    /// Handlers increment the first counter, and Update refreshes when it is larger than the stored
    /// copy and then stores it. Several requests made before Update runs still produce a single
    /// refresh.
    /// </summary>
    uint RequiresRefreshAllSlotsCounterLast = 0;

    uint RequiresRefreshAllLobbyDataCounter = 0;
    /// <summary>
    /// Same scheme for lobby data. Its refresh waits for HeroCamp to load, so requests made during
    /// loading pile up and are served by one RefreshLobbyData call afterwards.
    /// </summary>
    uint RequiresRefreshAllLobbyDataCounterLast = 0;

    /// <summary>
    /// Snapshot of the lobby root's objects that is handed back to the fader on every Show, so each
    /// fade-in starts from the state captured in Awake.
    /// </summary>
    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    /// <summary>
    /// Checks both singletons for null before asking about membership, so callers get false instead
    /// of an exception when either object is absent.
    /// </summary>
    public static bool IsActiveSteamMultiplayer()
    {
        return SingletonMonoBehaviour<UISteamLobby>.Instance != null && SingletonMonoBehaviour<SteamLobby>.Instance != null && SingletonMonoBehaviour<SteamLobby>.Instance.IsInLobby();
    }

    protected override void Awake()
    {
        base.Awake();
        // Taken in Awake, before the menu has ever been shown or faded.
        this.MultiplayerLobbyRoot.GetComponent<UIScreenFader>().GetStateOfObjectsNow(this.MultiplayerLobbyRoot, this.CachedStoredObjects);
    }

    /// <summary>
    /// A coroutine, so that CheckStartupArguments runs one frame after the subscriptions below,
    /// once other components have had a frame to set themselves up.
    /// </summary>
    IEnumerator Start()
    {
        // Setup chatting callback
        SingletonMonoBehaviour<SteamLobby>.Instance.OnChatMessageReceived += OnChatReceived;

        SingletonMonoBehaviour<SteamLobby>.Instance.OnFriendRequestedYouToJoinHisHerLobby += OnFriendRequestedYouToJoinHisHerLobby;

        SingletonMonoBehaviour<SteamLobby>.Instance.OnEnterLobby += OnEnterLobby;

        SingletonMonoBehaviour<SteamLobby>.Instance.OnLobbyMembersUpdated += RefreshAllSlotsFlag;
        // Both lobby events go through counters instead of refreshing directly, so the real work
        // happens in Update.
        SingletonMonoBehaviour<SteamLobby>.Instance.OnLobbyDataUpdated += RefreshAllLobbyData;

        yield return null;

        CheckStartupArguments();
    }

    public bool IsVisible()
    {
        return this.MultiplayerLobbyRoot.activeSelf;
    }

    public void Show()
    {
        // Show menu by enabling root object
        MultiplayerLobbyRoot.SetActive(true);

        // The cached snapshot is restored before FadeIn, so a menu that was faded out starts again
        // from its stored layout.
        this.MultiplayerLobbyRoot.GetComponent<UIScreenFader>().PrepareToFadeIn(this.MultiplayerLobbyRoot, this.CachedStoredObjects);
        this.MultiplayerLobbyRoot.GetComponent<UIScreenFader>().FadeIn(true);

        // Both panels are switched off first, and then exactly one is switched on to match current
        // membership.
        LobbyScreen_NoLobby.SetActive(false);
        LobbyScreen_InLobby.SetActive(false);

        if (SingletonMonoBehaviour<SteamLobby>.Instance.IsInLobby())
        {
            LobbyScreen_InLobby.SetActive(true);
        }
        else
        {
            LobbyScreen_NoLobby.SetActive(true);
        }

    }

    public void Hide()
    {
        // Only the fader is called here. IsVisible reads the root's activeSelf, which this method
        // does not change itself.
        this.MultiplayerLobbyRoot.GetComponent<UIScreenFader>().FadeOut(true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Remove chatting callback
        if (SingletonMonoBehaviour<SteamLobby>.Instance != null)
        {
            SingletonMonoBehaviour<SteamLobby>.Instance.OnChatMessageReceived -= OnChatReceived;

            SingletonMonoBehaviour<SteamLobby>.Instance.OnFriendRequestedYouToJoinHisHerLobby -= OnFriendRequestedYouToJoinHisHerLobby;

            SingletonMonoBehaviour<SteamLobby>.Instance.OnEnterLobby -= OnEnterLobby;

            SingletonMonoBehaviour<SteamLobby>.Instance.OnLobbyMembersUpdated -= RefreshAllSlotsFlag;
            SingletonMonoBehaviour<SteamLobby>.Instance.OnLobbyDataUpdated -= RefreshAllLobbyData;
        }
    }

    void RefreshAllLobbyData()
    {
        RequiresRefreshAllLobbyDataCounter++;
    }

    /// <summary>
    /// A membership change needs both passes. Update runs the slot rebuild before the data pass, so
    /// ready and loading flags are then read for the newly bound users.
    /// </summary>
    void RefreshAllSlotsFlag()
    {
        RequiresRefreshAllSlotsCounter++;
        RequiresRefreshAllLobbyDataCounter++;
    }

    /// <summary>
    /// Both friend invites and the command-line path end here. The raw lobby id is wrapped in a
    /// CSteamID for the invitation screen.
    /// </summary>
    private void OnFriendRequestedYouToJoinHisHerLobby(CSteamID user, ulong lobbyId)
    {
        SingletonMonoBehaviour<UIInvitationScreen>.Instance.Show(user, new CSteamID(lobbyId));
    }

    /// <summary>
    /// Held for the whole of OnChatReceived, so two messages never change hero slots or lobby data
    /// at the same time.
    /// </summary>
    private readonly object ChatLockObject = new object();

    /// <summary>
    /// Handles messages received through the lobby chat
    /// </summary>
    /// <param name="msg"></param>
    private void OnChatReceived(LobbyChatMsg_t msg)
    {
        lock (ChatLockObject)
        {
            // Only entries of the chat-message type are handled; every other entry type returns
            // here.
            if (msg.m_eChatEntryType != (byte)EChatEntryType.k_EChatEntryTypeChatMsg)
            {
                // ignore
                return;
            }

            // chatterID is the member who posted the entry. senderId is the id given as the third
            // argument to SendChat, which Kick uses to name its target. If the entry can't be
            // read, only a warning is logged.
            if (SingletonMonoBehaviour<SteamLobby>.Instance.GetChat(msg.m_iChatID, out CSteamID chatterID, out string chatMessage, out SteamLobbyMessageId lobbyMessageId, out CSteamID senderId))
            {
                // The Chat case reads PersonaName through a null-conditional on the same lookup,
                // so a user with no data yet shows with an empty name.
                SingletonMonoBehaviour<SteamUserManagement>.Instance.GetUser(chatterID);
                SingletonMonoBehaviour<SteamUserManagement>.Instance.GetUser(senderId);


                switch (lobbyMessageId)
                {
                    case SteamLobbyMessageId.Chat:
                        {
                            // Appends one "Name: text" line to the running history. This is the
                            // only place the history text is written.
                            ChatHistoryText.text += SingletonMonoBehaviour<SteamUserManagement>.Instance.GetUser(chatterID)?.PersonaName + ": " + chatMessage + "\n";
                            break;
                        }
                    case SteamLobbyMessageId.InitiateP2P:
                        {
                            break;
                        }
                    // Only the owner applies quest requests. The chat text is stored unchanged as
                    // the quest index and a new seed is drawn, and every member then reads both
                    // from lobby data.
                    case SteamLobbyMessageId.PlayerRequestQuest:
                        {
                            if (SingletonMonoBehaviour<SteamLobby>.Instance.IsLobbyOwner() == false)
                            {
                                break;
                            }

                            SingletonMonoBehaviour<SteamLobby>.Instance.SetLobbyData(UISteamLobby.MetaData_QuestIndex, chatMessage);
                            // Random.Range with int arguments excludes the upper bound, so the
                            // seed falls in 0 to int.MaxValue - 2.
                            SingletonMonoBehaviour<SteamLobby>.Instance.SetLobbyData(UISteamLobby.MetaData_Seed, UnityEngine.Random.Range(0, int.MaxValue - 1).ToString());

                            break;
                        }
                    // Owner-side handling of a hero pick, in three passes over
                    // SelectedStartingHeroes: deselect, update in place, or add to the first free
                    // slot.
                    case SteamLobbyMessageId.PlayerRequestHero:
                        {
                            if (SingletonMonoBehaviour<SteamLobby>.Instance.IsLobbyOwner() == false)
                            {
                                break;
                            }

                            SteamLobbyCharacter _Request = JsonUtility.FromJson<SteamLobbyCharacter>(chatMessage);

                            // Players may only change their own heroes
                            if (_Request == null || _Request.SteamPlayerId != chatterID.m_SteamID)
                            {
                                break;
                            }

                            bool _SuccessInRemoval = false;

                            // An empty asset (AssetId.Nill) in UnlockedHeroData means deselect.
                            // The slot whose player and hero id both match is freed, and its lobby
                            // key is set to null. The flag is set even when no slot matches, so a
                            // deselect never falls through to the update or add passes.
                            if (_Request.UnlockedHeroData.Asset_Id == AssetId.Nill)
                            {
                                _SuccessInRemoval = true; // Setting this to true will cause the next operation to be skipped

                                // Remove character
                                for (int i = 0; i < HeroCamp.SelectedStartingHeroes.Length; i++)
                                {
                                    if (HeroCamp.SelectedStartingHeroes[i] != null && 
                                        HeroCamp.SelectedStartingHeroes[i].PlayerId.m_SteamID == _Request.SteamPlayerId &&
                                        HeroCamp.SelectedStartingHeroes[i].HeroData.Asset_Id.Id == _Request.HeroAssetId)
                                    {
                                        SingletonMonoBehaviour<HeroCamp>.Instance.RemoveSelectedHero(i);
                                        // The slot index is also the index into
                                        // MetaData_SelectedHero, which is how non-owners map each
                                        // lobby key back to a slot.
                                        SteamMatchmaking.SetLobbyData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, MetaData_SelectedHero[i], null);
                                        break;
                                    }
                                }
                            }

                            // Check if the character exists
                            if (_SuccessInRemoval == false)
                            {
                                // Update pass: a slot held by the same player with the same hero
                                // id receives the new UnlockedHeroData.
                                for (int i = 0; i < HeroCamp.SelectedStartingHeroes.Length; i++)
                                {
                                    if (HeroCamp.SelectedStartingHeroes[i] != null &&
                                        HeroCamp.SelectedStartingHeroes[i].PlayerId.m_SteamID == _Request.SteamPlayerId &&
                                        HeroCamp.SelectedStartingHeroes[i].HeroData.Asset_Id.Id == _Request.HeroAssetId)
                                    {
                                        // Update HeroData
                                        _SuccessInRemoval = true;

                                        // Because sometimes we might want to just send the id...
                                        if (_Request.UnlockedHeroData.Asset_Id == AssetId.Nill)
                                        {
                                            // Remove character
                                            SingletonMonoBehaviour<HeroCamp>.Instance.RemoveSelectedHero(i);
                                            SteamMatchmaking.SetLobbyData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, MetaData_SelectedHero[i], null);
                                        }
                                        else
                                        {

                                            HeroCamp.SelectedStartingHeroes[i].HeroData = _Request.UnlockedHeroData;
                                            // The raw request JSON is stored as the key value, so
                                            // non-owners decode the same SteamLobbyCharacter that
                                            // the player sent.
                                            SteamMatchmaking.SetLobbyData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, MetaData_SelectedHero[i], chatMessage);
                                        }

                                        break;
                                    }
                                }
                            }

                            // If the character didn't exist, try adding it
                            if (_SuccessInRemoval == false &&
                                IsAllowedToSelectMoreHeroes(new CSteamID(_Request.SteamPlayerId)) &&
                                IsAllowedToSelectSpecificHero(new AssetId(_Request.HeroAssetId)))
                            {
                                // Add hero here 
                                for (int i = 0; i < HeroCamp.SelectedStartingHeroes.Length; i++)
                                {
                                    // Reached only when the player is under their hero limit and
                                    // no slot already holds this hero. The first empty slot takes
                                    // it, and the lobby key is written before the hero is added
                                    // locally.
                                    if (HeroCamp.SelectedStartingHeroes[i] == null)
                                    {
                                        // Save hero
                                        SteamMatchmaking.SetLobbyData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, MetaData_SelectedHero[i], chatMessage);

                                        // Load hero
                                        SingletonMonoBehaviour<HeroCamp>.Instance.AddHeroToStartingParty(_Request.UnlockedHeroData, i);
                                        // PlayerId is set after the add so that
                                        // IsAllowedToSelectMoreHeroes and
                                        // UpdateMultiplayerCharacters can tell whose hero occupies
                                        // the slot.
                                        HeroCamp.SelectedStartingHeroes[i].PlayerId = new CSteamID(_Request.SteamPlayerId);

                                        _SuccessInRemoval = true;


                                        break;
                                    }
                                }


                            }



                            break;
                        }
                    // Acted on only when the owner posted it and named the local user as the
                    // target. Every other member ignores it.
                    case SteamLobbyMessageId.Kick:
                        {
                            // If you're kicked, leave the lobby
                            if (IsSentByLobbyOwner(chatterID) && senderId == SteamUser.GetSteamID())
                            {
                                OnCloseLobby();
                            }
                            break;
                        }
                    case SteamLobbyMessageId.Abandon:
                        {
                            // Only the owner can abandon. Members then end the match, load the
                            // hero camp and stop queued messages, in that order.
                            if (IsSentByLobbyOwner(chatterID) == false)
                            {
                                break;
                            }

                            SingletonMonoBehaviour<MultiplayerMatch>.Instance.Abandon();
                            SingletonMonoBehaviour<SceneLoader>.Instance.LoadHeroCampFromGame();
                            SingletonMonoBehaviour<MessageSystem>.Instance.StopAllMessages();
                            break;
                        }
                    // Before leaving, OnCloseLobby on the owner's side sends this, and each member
                    // that receives it runs OnCloseLobby as well.
                    case SteamLobbyMessageId.DisbandLobby:
                        {
                            // The owner leaves right after sending, so the sender may no longer be in the lobby or its owner
                            if (IsSentByLobbyOwner(chatterID) || SingletonMonoBehaviour<SteamLobby>.Instance.GetIndexOfLobbyMember(chatterID) == null)
                            {
                                OnCloseLobby();
                            }
                            break;
                        }
                    case SteamLobbyMessageId.StartGame:
                        {
                            // A start message from the owner makes each member run
                            // UIMainMenu.OnSinglePlayer.
                            if (IsSentByLobbyOwner(chatterID))
                            {
                                SingletonMonoBehaviour<UIMainMenu>.Instance.OnSinglePlayer();
                            }
                            break;
                        }
                }
            }
            else
            {
                Debug.LogWarning($"FAILED TO GET TEXT ENTRY FOR CHAT");
            }
        }
    }

    /// <summary>
    /// Compares against Steam's current owner of myLobbyId, so the result reflects ownership when
    /// the message is processed rather than when it was sent.
    /// </summary>
    private bool IsSentByLobbyOwner(CSteamID chatterID)
    {
        return chatterID == SteamMatchmaking.GetLobbyOwner(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId);
    }

    /// <summary>
    /// Make sure that the same hero cannot be picked twice
    /// </summary>
    /// <param name="hero"></param>
    /// <returns></returns>
    public bool IsAllowedToSelectSpecificHero(AssetId hero)
    {
        // Refuses a hero if any slot, held by any player, already has the same asset.
        for (int i = 0; i < HeroCamp.SelectedStartingHeroes.Length; i++)
        {
            if (HeroCamp.SelectedStartingHeroes[i] != null &&
                HeroCamp.SelectedStartingHeroes[i].HeroData.Asset_Id == hero)
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Make sure to limit the amount of heroes that player can select
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public bool IsAllowedToSelectMoreHeroes(CSteamID player)
    {
        // Counts the slots held by this player. With 1 or 2 players the limit is two heroes each;
        // otherwise it is one. For example, in a two-player lobby a player holding two heroes is
        // refused, and in a three-player lobby a player holding one hero is refused. A count of 0
        // players falls to the one-hero limit.
        int heroCount = 0;
        for (int i = 0; i < HeroCamp.SelectedStartingHeroes.Length; i++)
        {
            if (HeroCamp.SelectedStartingHeroes[i] != null && HeroCamp.SelectedStartingHeroes[i].PlayerId == player)
            {
                heroCount++;
            }
        }

        // The player count comes from bound lobby slots, so it reflects the last RefreshAllSlots
        // pass.
        int totalPlayers = SingletonMonoBehaviour<UISteamLobby>.Instance.GetTotalPlayers();

        if (totalPlayers == 1 || totalPlayers == 2)
        {
            if (heroCount >= 2)
            {
                return false;
            }
        }
        else
        {
            if (heroCount >= 1)
            {
                return false;
            }
        }

        return true;
    }


    public void OnCreateLobby()
    {
        SingletonMonoBehaviour<SteamLobby>.Instance.CreateLobby();
    }

    /// <summary>
    /// Switches to the in-lobby panel, enables the invite button for the owner, and schedules a
    /// data pass so quest, ready state and heroes are read for the joined lobby.
    /// </summary>
    void OnEnterLobby()
    {
        // Update UI
        {
            LobbyScreen_NoLobby.SetActive(false);
            LobbyScreen_InLobby.SetActive(true);

            if (SingletonMonoBehaviour<SteamLobby>.Instance.IsLobbyOwner())
            {
                InviteLobbyButton.GetComponent<Button>().interactable = true;

            }
        }

        RequiresRefreshAllLobbyDataCounter++;
    }

    /// <summary>
    /// Shows the no-lobby panel, leaves the lobby, and clears quest and hero selections where those
    /// singletons exist. The slot counter is raised, so Update rebuilds the slots on its next pass.
    /// </summary>
    public void OnCloseLobby()
    {
        // Update UI
        LobbyScreen_NoLobby.SetActive(true);
        LobbyScreen_InLobby.SetActive(false);

        // Send disband message
        if (SingletonMonoBehaviour<SteamLobby>.Instance.IsLobbyOwner())
        {
            // Sent before LeaveLobby, while the owner is still a member and can post to the lobby.
            SingletonMonoBehaviour<SteamLobby>.Instance.SendChat(SteamLobbyMessageId.DisbandLobby, SteamNullString, SteamUser.GetSteamID());
        }

        SingletonMonoBehaviour<SteamLobby>.Instance.LeaveLobby();

        if (SingletonMonoBehaviour<UIElderScreen>.Instance != null)
        {
            SingletonMonoBehaviour<UIElderScreen>.Instance.Clear();
        }
        if (SingletonMonoBehaviour<HeroCamp>.Instance != null)
        {
            SingletonMonoBehaviour<HeroCamp>.Instance.ClearSelectedHeroes();
        }

        // Only slots are rebuilt here; the lobby data pass is not scheduled.
        RequiresRefreshAllSlotsCounter++;
    }

    public void OnInvite()
    {
        SingletonMonoBehaviour<SteamLobby>.Instance.SelectPlayerToInvite();
    }

    /// <summary>
    /// Send text message to everyone in lobby
    /// </summary>
    /// <param name="text"></param>
    public void SendText(string text)
    {
        // The message is taken from the chat input field. Empty input sends nothing, and the field
        // is cleared only after a send.
        TMP_InputField chatInput = ChatHistoryInputText.GetComponent<TMP_InputField>();

        if (!string.IsNullOrEmpty(chatInput.text))
        {
            // Nothing is appended to the history here; only the Chat case in OnChatReceived writes
            // to it.
            SingletonMonoBehaviour<SteamLobby>.Instance.SendChat(SteamLobbyMessageId.Chat, chatInput.text, SteamUser.GetSteamID());

            // reset field
            chatInput.text = string.Empty;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The counter is copied once, so the value compared and the value stored are the same.
        uint requiresRefreshAllSlots = this.RequiresRefreshAllSlotsCounter;
        if (requiresRefreshAllSlots > RequiresRefreshAllSlotsCounterLast)
        {
            RequiresRefreshAllSlotsCounterLast = requiresRefreshAllSlots;
            RefreshAllSlots();
        }

        // Wait until hero camp is loaded... 'cause you know, we're accessing some stuff in there.
        bool _ReadyForRefresh = true;
        // The data pass is held back only while a HeroCamp exists and has not finished loading.
        // With no HeroCamp it runs at once, and held requests stay counted until loading ends.
        if (SingletonMonoBehaviour<HeroCamp>.Instance != null && SingletonMonoBehaviour<HeroCamp>.Instance.HasFinishLoading == false)
        {
            _ReadyForRefresh = false;
        }

        if (_ReadyForRefresh)
        {
            uint RequiresRefreshAllLobbyData = this.RequiresRefreshAllLobbyDataCounter;
            if (RequiresRefreshAllLobbyData > RequiresRefreshAllLobbyDataCounterLast)
            {
                RequiresRefreshAllLobbyDataCounterLast = RequiresRefreshAllLobbyData;
                RefreshLobbyData();
            }
        }
    }


    /// <summary>
    /// Upload local player characters to steam
    /// </summary>
    public void UpdateMultiplayerCharacters()
    {
        // Sends a PlayerRequestHero message for each slot the local player holds, built from the
        // profile's unlocked data for that hero. On the owner, a matching slot turns such a
        // message into an update in place.
        for (int heroId = 0; heroId < HeroCamp.SelectedStartingHeroes.Length; heroId++)
        {
            if (HeroCamp.SelectedStartingHeroes[heroId] == null)
            {
                continue;
            }

            if (HeroCamp.SelectedStartingHeroes[heroId].PlayerId != SteamUser.GetSteamID())
            {
                continue;
            }

            // Upload hero
            PlayerProfile.UnlockedCharacterData _Character = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.FindUnlockedHeroData(HeroCamp.SelectedStartingHeroes[heroId].HeroData.Asset_Id);
            // Heroes missing from the active profile are skipped and not sent.
            if (_Character != null)
            {
                SteamLobbyCharacter _SendTarget = new SteamLobbyCharacter();
                _SendTarget.UnlockedHeroData = _Character;
                _SendTarget.SteamPlayerId = SteamUser.GetSteamID().m_SteamID;
                // Both ids are set, because the owner checks SteamPlayerId against the poster and
                // matches slots by HeroAssetId.
                _SendTarget.HeroAssetId = _Character.Asset_Id.Id;

                string _Json = JsonUtility.ToJson(_SendTarget);
                SingletonMonoBehaviour<SteamLobby>.Instance.SendChat(SteamLobbyMessageId.PlayerRequestHero, _Json, SteamUser.GetSteamID());
            }
        }
    }

    /// <summary>
    /// One lobby key per shared hero slot, where the array index is the slot index. Its length of
    /// three bounds the non-owner loop in RefreshLobbyData.
    /// </summary>
    static public string[] MetaData_SelectedHero =
    {
        "GlobalSelectedHero0",
        "GlobalSelectedHero1",
        "GlobalSelectedHero2",
    };

    public const string MetaData_QuestIndex = "QuestIndex";
    /// <summary>
    /// Member data keys. Only the exact string "true" counts as set when RefreshLobbyData reads
    /// them.
    /// </summary>
    public const string MetaData_IsReadyToPlay = "IsReadyToPlay";
    public const string MetaData_IsLoadComplete = "IsLoadComplete";
    public const string MetaData_Seed = "Seed";

    /// <summary>
    /// Applies lobby data to the local UI in three parts: quest selection, each slot's ready and
    /// loading flags, and, on non-owners only, the shared hero slots.
    /// </summary>
    void RefreshLobbyData()
    {
        // Update the quest (For the members of the lobby)
        if (SingletonMonoBehaviour<UIElderScreen>.Instance != null)
        {
            string _QuestIndex = SteamMatchmaking.GetLobbyData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, MetaData_QuestIndex);
            if (string.IsNullOrEmpty(_QuestIndex) == false)
            {
                // For example, "4" becomes 4. The quest is set up again only when it differs from
                // the currently selected index, so repeated refreshes leave an unchanged quest
                // alone.
                int questIndex = int.Parse(_QuestIndex);

                if (SingletonMonoBehaviour<UIElderScreen>.Instance != null && questIndex != SingletonMonoBehaviour<UIElderScreen>.Instance.SelectedQuestIndexInDatabase)
                {
                    SingletonMonoBehaviour<UIElderScreen>.Instance.SetupQuestInPlayerProfileAndOverheadDisplayer(questIndex);
                }
            }
            else
            {
                // With no quest key present, the local quest selection is cleared.
                SingletonMonoBehaviour<UIElderScreen>.Instance.Clear();
            }
        }

        // Update Loaded and Ready State for Slots
        for (int i = 0; i < LobbySlots.Length; i++)
        {
            // Empty slots are skipped. For each bound user, both flags are read from that member's
            // own lobby data.
            CSteamID user = LobbySlots[i].User;
            bool _Ready = false;
            if (user != CSteamID.Nil)
            {
                _Ready = SteamMatchmaking.GetLobbyMemberData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, user, MetaData_IsReadyToPlay) == "true";
                LobbySlots[i].IsCompletedLoading = SteamMatchmaking.GetLobbyMemberData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, user, MetaData_IsLoadComplete) == "true";
                LobbySlots[i].SetReadyStatus(_Ready);
            }
        }

        // Update Character Selection
        if (SingletonMonoBehaviour<HeroCamp>.Instance != null)
        {
            // The owner writes these keys in OnChatReceived, so only the other members read them
            // back here.
            if (SingletonMonoBehaviour<SteamLobby>.Instance.IsLobbyOwner() == false)
            {
                for (int heroIndex = 0; heroIndex < MetaData_SelectedHero.Length; heroIndex++)
                {
                    string _HeroJson = SteamMatchmaking.GetLobbyData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, MetaData_SelectedHero[heroIndex]);
                    // An empty key means the slot is free, so any hero held there locally is
                    // removed.
                    if (string.IsNullOrEmpty(_HeroJson))
                    {
                        if (HeroCamp.SelectedStartingHeroes[heroIndex] != null)
                        {
                            SingletonMonoBehaviour<HeroCamp>.Instance.RemoveSelectedHero(heroIndex);
                        }

                        continue;
                    }
                    // The stored value is the request JSON that the owner copied from a
                    // PlayerRequestHero message.
                    SteamLobbyCharacter _Hero = JsonUtility.FromJson<SteamLobbyCharacter>(_HeroJson);

                    if (_Hero.UnlockedHeroData == null)
                    {
                        if (HeroCamp.SelectedStartingHeroes[heroIndex] != null)
                        {
                            SingletonMonoBehaviour<HeroCamp>.Instance.RemoveSelectedHero(heroIndex);
                        }
                    }
                    else
                    {
                        // If the same hero is already in the slot, only its data is refreshed.
                        // Otherwise the hero is added to the slot and tagged with its player.
                        if (HeroCamp.SelectedStartingHeroes[heroIndex] != null && HeroCamp.SelectedStartingHeroes[heroIndex].HeroData.Asset_Id.Id == _Hero.HeroAssetId)
                        {
                            HeroCamp.SelectedStartingHeroes[heroIndex].HeroData = _Hero.UnlockedHeroData;
                            continue;
                        }

                        // If the hero hasn't been added yet
                        SingletonMonoBehaviour<HeroCamp>.Instance.AddHeroToStartingParty(_Hero.UnlockedHeroData, heroIndex);
                        HeroCamp.SelectedStartingHeroes[heroIndex].PlayerId = new CSteamID(_Hero.SteamPlayerId);
                    }
                }
            }

        }
    }

    #region Utility Functions
    /// <summary>
    /// Counts bound slots and loaded slots and compares them. With no bound slots this returns
    /// true, since 0 == 0.
    /// </summary>
    public bool HaveAllPlayersLoaded()
    {
        int TotalPlayers = 0;
        int LoadedPlayers = 0;
        for (int i = 0; i < LobbySlots.Length; i++)
        {
            if (LobbySlots[i].User != CSteamID.Nil)
            {
                TotalPlayers++;
                if (LobbySlots[i].IsCompletedLoading)
                {
                    LoadedPlayers++;
                }
            }
        }

        return TotalPlayers == LoadedPlayers;
    }

    /// <summary>
    /// Counts slots with a bound user rather than asking Steam, so it changes only when
    /// RefreshAllSlots runs.
    /// </summary>
    public int GetTotalPlayers()
    {
        int TotalPlayers = 0;
        for (int i = 0; i < LobbySlots.Length; i++)
        {
            if (LobbySlots[i].User != CSteamID.Nil)
            {
                TotalPlayers++;
            }
        }

        return TotalPlayers;
    }

    /// <summary>
    /// Updates the slots
    /// </summary>
    void RefreshAllSlots()
    {
        // Make all slots inactive first
        for (int i = 0; i < LobbySlots.Length; i++)
        {
            // Every slot is reset first, so departed members leave empty slots and the remaining
            // members are bound again from index 0.
            LobbySlots[i].ResetState();
        }

        if (SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId != CSteamID.Nil)
        {
            // Cleared first, because GetAllLobbyMembers fills the list it is given.
            LobbyMembers.Clear();
            SingletonMonoBehaviour<SteamLobby>.Instance.GetAllLobbyMembers(LobbyMembers);

            if (LobbyMembers.Count > LobbySlots.Length)
            {
                Debug.Log("PROBLEM: LobbyMembers.Count > 3");
            }

            // Using servers
            for (int iLobby = 0; iLobby < LobbyMembers.Count; ++iLobby)
            {
                CSteamID user = LobbyMembers[iLobby];
                if (user == CSteamID.Nil)
                {
                    Debug.Log("PROBLEM: if(user == CSteamID.Nil)");
                }

                // Setup slot
                UISteamLobbySlot slot = LobbySlots[iLobby];
                slot.BindUser(user);
                // The kick button appears only for the owner and only on other players' slots.
                slot.KickButton.SetActive(SingletonMonoBehaviour<SteamLobby>.Instance.IsLobbyOwner() && user != SteamUser.GetSteamID());
                // Ready shows false until the data pass, which RefreshAllSlotsFlag schedules at
                // the same time, reads the real flag.
                slot.SetReadyStatus(false);
            }
        }
    }

    #endregion
}
