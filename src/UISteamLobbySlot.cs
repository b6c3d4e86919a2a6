/*
 * Shows one player slot in the lobby list. UISteamLobby resets it and binds a user to it, its
 * Update fetches that user's name and avatar, and its buttons send a kick message or flip the
 * local player's ready flag in Steam lobby member data.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using DarkTonic.MasterAudio;

public class UISteamLobbySlot : MonoBehaviour
{
    public GameObject KickButton;
    public GameObject ReadyButton;

    public TMP_Text Title;

    public RawImage Icon;

    /// <summary>
    /// Slot 0 is lobby host while rest are client
    /// </summary>
    public int SlotIndex;

    /// <summary>
    /// Polls every frame so the name and avatar appear once user data is available. While GetUser
    /// returns null, the slot keeps its current text and icon.
    /// </summary>
    void Update()
    {
        if (User != CSteamID.Nil)
        {
            MyUserData = SingletonMonoBehaviour<SteamUserManagement>.Instance.GetUser(User);
            if (MyUserData != null)
            {
                Title.text = MyUserData.PersonaName;
                Icon.texture = MyUserData.MediumAvatar;
                Icon.gameObject.SetActive(true);
            }
        }
    }

    SteamUserManagement.SteamUserData MyUserData;

    public CSteamID User { get; set; }

    // MARK: UI Stuff
    public bool IsReadyToPlay { get; private set; }
    public bool IsCompletedLoading
    {
        get; set;
    }

    #region Interaction Callbacks
    public void OnKickPlayer()
    {
        // Posts a Kick message naming this slot's user. Only members who check it against the
        // owner and find themselves named will leave.
        if (SingletonMonoBehaviour<SteamLobby>.Instance.SendChat(SteamLobbyMessageId.Kick, UISteamLobby.SteamNullString, User) == false)
        {
            Debug.Log("Failed to send KICK message");
        }
        return;
    }

    public void OnMarkIsReadyChanged()
    {
        string _Property = UISteamLobby.MetaData_IsReadyToPlay;
        // Writes the opposite of the displayed state. IsReadyToPlay itself changes only when
        // RefreshLobbyData reads the value back and calls SetReadyStatus.
        string _Value = IsReadyToPlay == false ? "true" : "false";

        SteamMatchmaking.SetLobbyMemberData(SingletonMonoBehaviour<SteamLobby>.Instance.myLobbyId, _Property, _Value);
    }
    #endregion

    /// <summary>
    /// Reset UI/values for empty state
    /// </summary>
    public void ResetState()
    {
        // Update UI
        KickButton.SetActive(false);
        Title.text = "Empty";

        Icon.gameObject.SetActive(false);
        Icon.texture = null;

        User = CSteamID.Nil;

        SetReadyStatus(false);

        MyUserData = null;

        IsCompletedLoading = false;
        IsReadyToPlay = false;
    }

    public void SetReadyStatus(bool isReady)
    {
        IsReadyToPlay = isReady;

        // Only the slot bound to the local user gets an interactive ready button.
        if (User == SteamUser.GetSteamID())
        {
            ReadyButton.GetComponent<Button>().interactable = true;
        }
        else
        {
            ReadyButton.GetComponent<Button>().interactable = false;
        }
        TextMeshProUGUI Text = ReadyButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();

        if (isReady)
        {
            Text.text = "Ready!";
            Text.color = Color.green;
        }
        else
        {
            Text.text = "Not Ready";
            Text.color = Color.red;
        }
    }

    public void BindUser(CSteamID user)
    {
        User = user;
    }
}
