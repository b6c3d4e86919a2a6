/*
 * A Steam lobby invitation popup. Show fills in the inviting user's name and avatar and fades the
 * panel in. Accept clears the elder screen and hero camp selections, where those exist, before
 * joining the stored lobby. Decline only fades out.
 */
using Steamworks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIInvitationScreen : SingletonMonoBehaviour<UIInvitationScreen>
{
    public UIScreenFader Root;
    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();
    public TMP_Text Title;
    public RawImage Icon;

    public CSteamID SteamUser { get; set; }
    public CSteamID LobbyId { get; private set; }

    void Start()
    {
        // Records the panel's starting UI state once; Show needs it to prepare each fade-in, so
        // Start must run before the first Show.
        Root.GetStateOfObjectsNow(Root.gameObject, CachedStoredObjects);
    }

    void Update()
    {

    }

    public void Show(CSteamID user, CSteamID lobbyId)
    {
        this.SteamUser = user;
        this.LobbyId = lobbyId;
        var name = SingletonMonoBehaviour<SteamUserManagement>.Instance.GetUser(user);
        this.Title.text = name.PersonaName;
        this.Icon.texture = name.MediumAvatar;

        Root.PrepareToFadeIn(this.Root.gameObject, CachedStoredObjects);
        Root.FadeIn(true);
    }

    public void Hide()
    {
        Root.FadeOut(true);
    }

    public void Accept()
    {
        if (UIElderScreen.Instance != null)
            UIElderScreen.Instance.Clear();

        if (HeroCamp.Instance != null)
            HeroCamp.Instance.ClearSelectedHeroes();

        SteamLobby.Instance.JoinLobby(UIInvitationScreen.Instance.LobbyId);
        Hide();
    }

    public void Decline()
    {
        Hide();
    }
}
