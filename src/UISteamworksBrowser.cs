/*
 * Drives the in-game browser for Steam Workshop worlds. Show puts up a waiting screen and asks
 * SteamworksBrowser for subscribed worlds, and ShowWorldsForPage fills pooled UIPlayLevel slots or
 * shows the empty screen. Picking a slot goes through ViewWorld, which stores it in
 * ViewingWorldRef. Update, OnDownloadPlayActiveMap and OnUninstallItem all read that reference, so
 * ViewWorld must run before any of them. While the detail view is open, Update polls the item's
 * Steam state every frame and uses GetPlayState to turn it into the action button's label.
 * Pressing that button subscribes, downloads, updates or loads the world bytes and hands off to
 * UIElderScreen, depending on that same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using NaughtyAttributes;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISteamworksBrowser : SingletonMonoBehaviour<UISteamworksBrowser>
{
    public TextMeshProUGUI DebugTextUI;
    public GameObject BrowserRoot;
    public GameObject Subscreen_AllWorlds;
    public GameObject Subscreen_NoWorlds;
    public GameObject ViewWorldScreenUI;
    public GameObject WaitingResultsScreenUI;
    public GameObject BrowseButton;
    public RawImage ViewWorld_ImageRef;
    public TextMeshProUGUI ViewWorld_Title;
    public TMP_InputField ViewWorld_Description;
    public TextMeshProUGUI ViewWorld_CreatedBy;
    public UIPageController PageController;

    public GameObject ViewWorld_UninstallButton;
    public GameObject ViewWorld_DownloadButton;

    /// <summary>
    /// The world shown in the detail view. Only ViewWorld sets it, and IsItemInstalled writes its
    /// WorldPath and LastUpdateTime through out parameters.
    /// </summary>
    UIPlayLevel ViewingWorldRef;

    public uint PageIndex = 1;

    [Button]
    public void Show()
    {
        BrowserRoot.SetActive(true);
        WaitingResultsScreenUI.SetActive(true);
        Subscreen_AllWorlds.SetActive(false);
        Subscreen_NoWorlds.SetActive(false);
        BrowseButton.SetActive(false);
        // The pager is prepared with zero items so it starts empty while results are pending;
        // ShowWorldsForPage calls it again with the real count.
        PageController.PrepareAndShow(Subscreen_AllWorlds.transform, 0);
        PlayBrowserRootAnimation();

        // If this returns null or an empty list, the no-worlds screen is shown at once; otherwise
        // the waiting screen stays up until ShowWorldsForPage runs.
        var result = SteamworksBrowser.Instance.DownloadsSubscribedWorldsForPage();

        if (result == null || result.Count == 0)
        {
            ShowWorldsForPage(null, null, null);
        }
    }

    /// <summary>
    /// Uses this object's instance id as the tween id, so a repeated call kills the running pop
    /// before starting a new one instead of stacking scale tweens. The root scales from 1.05 down
    /// to 1 over a quarter second.
    /// </summary>
    void PlayBrowserRootAnimation()
    {
        int id = gameObject.GetInstanceID();
        if (DOTween.IsTweening(id))
        {
            DOTween.Kill(id);
        }
        BrowserRoot.transform.DOScale(Vector3.one, 0.25f).From(1.05f).SetEase(Ease.OutCubic).SetId(id);
    }

    [Button]
    public void Hide()
    {
        BrowserRoot.SetActive(false);
        ViewWorldScreenUI.SetActive(false);
    }

    /// <summary>
    /// Opens the Workshop browse page, sorted by trend, inside the Steam overlay.
    /// </summary>
    public void BrowseWorkshopMaps()
    {
        Debug.Log("load Workshop url ");
        Steamworks.SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/workshop/browse/?appid=<STEAM_APP_ID>&browsesort=trend&section=readytouseitems");
    }

    enum ItemPlayStateId
    {
        Play                                            // Already downloaded and installed
        , RequiresUpdating                              // k_EItemStateNeedsUpdate -> Plx update before playing
        , Downloading                                   // k_EItemStateDownloading
        , WaitingForDownload                            // k_EItemStateDownloadPending
        , Unknown                                       // else
    }

    /// <summary>
    /// Maps Steam's item-state flags to a button action in a fixed priority: Downloading beats
    /// DownloadPending, which beats Installed plus NeedsUpdate, which beats plain Installed. For
    /// example, Installed | NeedsUpdate | Downloading yields Downloading. It also appends to the
    /// debug text and shows the uninstall button, so both callers use it only after checking the
    /// Subscribed flag.
    /// </summary>
    ItemPlayStateId GetPlayState(EItemState state)
    {
        DebugTextUI.text += $", k_EItemStateSubscribed";
        ViewWorld_UninstallButton.SetActive(true);

        if (state.HasFlag(EItemState.k_EItemStateDownloading))
        {
            return ItemPlayStateId.Downloading;
        }

        if (state.HasFlag(EItemState.k_EItemStateDownloadPending))
        {
            return ItemPlayStateId.WaitingForDownload;
        }

        if (state.HasFlag(EItemState.k_EItemStateInstalled) && state.HasFlag(EItemState.k_EItemStateNeedsUpdate))
        {
            return ItemPlayStateId.RequiresUpdating;
        }

        if (state.HasFlag(EItemState.k_EItemStateInstalled))
        {
            return ItemPlayStateId.Play;
        }

        return ItemPlayStateId.Unknown;
    }

    /// <summary>
    /// Runs only while the detail view is active, rebuilding the debug text from empty and
    /// recomputing the label each frame, so download percentages and state changes appear without
    /// any callback. It dereferences ViewingWorldRef, so the view must be opened through ViewWorld.
    /// </summary>
    void Update() // Show current progress of map downloading
    {
        if (ViewWorldScreenUI.activeInHierarchy)
        {
            ViewWorld_ImageRef.texture = ViewingWorldRef.ImageRef.texture;
            DebugTextUI.text = string.Empty;

            var state = SteamworksBrowser.Instance.GetItemState(ViewingWorldRef.MapDetails.m_nPublishedFileId);

            string text = "Install";
            // Install is the fallback label, kept for unsubscribed items and for the Unknown
            // state, whose case leaves it untouched.
            TextData localizationKey = new TextData("Menu.Steam.Install");      // Default

            // Unsubscribed items keep the default Install label and get the uninstall button
            // hidden; for subscribed ones, GetPlayState shows that button.
            if (state.HasFlag(EItemState.k_EItemStateSubscribed))
            {
                switch (GetPlayState(state))
                {
                    case ItemPlayStateId.Downloading:
                        DebugTextUI.text += $", k_EItemStateDownloading";
                        DebugTextUI.text += $":{SteamworksBrowser.Instance.Get100PercentDownloadStatus(ViewingWorldRef.MapDetails.m_nPublishedFileId)}";
                        text = $"{SteamworksBrowser.Instance.Get100PercentDownloadStatus(ViewingWorldRef.MapDetails.m_nPublishedFileId)}%";
                        // A null key marks the label as raw text (the download percentage, e.g.
                        // "42%") that must bypass localization below.
                        localizationKey = null;
                        break;
                    case ItemPlayStateId.Play:
                        DebugTextUI.text += $", k_EItemStateInstalled";
                        text = $"Play";
                        localizationKey.TextKey = "Menu.Play";
                        break;
                    case ItemPlayStateId.RequiresUpdating:
                        DebugTextUI.text += $", k_EItemStateNeedsUpdate";
                        text = $"Update";
                        localizationKey.TextKey = "Menu.Steam.Update";
                        break;
                    case ItemPlayStateId.WaitingForDownload:
                        DebugTextUI.text += $", k_EItemStateDownloadPending";
                        text = $"Waiting";
                        localizationKey.TextKey = "Menu.Steam.Waiting";
                        break;
                    case ItemPlayStateId.Unknown:
                        break;
                }
            }
            else
            { ViewWorld_UninstallButton.SetActive(false); }

            // The label is taken from the download button's second child, so changing that child
            // order breaks this lookup.
            var install = ViewWorld_DownloadButton.transform.GetChild(1).GetComponent<Assets.SimpleLocalization.Scripts.LocalizeTextTMP>();
            if (localizationKey == null)
            {
                install.OverrideText(text);
            }
            else
            {
                install.UpdateTextAndApply(localizationKey);
            }

            if (state.HasFlag(EItemState.k_EItemStateNone))
            {
                DebugTextUI.text += $", k_EItemStateNone";
            }

            // The owner's name comes from SteamUserManagement, whose LoadUser is called in
            // ViewWorld; until GetUser returns a user with a non-empty persona name, the line
            // stays blank.
            var playerData = SteamUserManagement.Instance.GetUser(new CSteamID(ViewingWorldRef.MapDetails.m_ulSteamIDOwner));
            if (playerData != null && !string.IsNullOrEmpty(playerData.PersonaName))
            {
                ViewWorld_CreatedBy.text = $"Created by {playerData.PersonaName}";
            }
            else
            {
                ViewWorld_CreatedBy.text = "";
            }

        }
    }

    /// <summary>
    /// Opens the detail view for one slot: it hides the grid, fills in the title and description
    /// from the slot's Workshop details, asks Steam for the install folder and update time, and
    /// requests the owner's profile so Update can show the creator.
    /// </summary>
    public void ViewWorld(UIPlayLevel map)
    {
        ViewingWorldRef = map;

        Subscreen_AllWorlds.SetActive(false);
        BrowseButton.SetActive(false);
        ViewWorldScreenUI.SetActive(true);

        ViewWorld_Description.text = map.MapDetails.m_rgchDescription;
        ViewWorld_Title.text = map.MapDetails.m_rgchTitle;

        // Refills the WorldPath and LastUpdateTime that ShowWorldsForPage cleared;
        // OnDownloadPlayActiveMap repeats this lookup if WorldPath is still empty.
        SteamworksBrowser.Instance.IsItemInstalled(ViewingWorldRef.MapDetails.m_nPublishedFileId, out ViewingWorldRef.WorldPath, out ViewingWorldRef.LastUpdateTime);

        SteamUserManagement.Instance.LoadUser(new CSteamID(map.MapDetails.m_ulSteamIDOwner));

        PlayBrowserRootAnimation();
    }

    /// <summary>
    /// Returns from the detail view to the grid; ViewingWorldRef is kept, but Update stops reading
    /// it once the view is inactive.
    /// </summary>
    public void OnBackFromViewWorld()
    {
        ViewWorldScreenUI.SetActive(false);
        Subscreen_AllWorlds.SetActive(true);
        BrowseButton.SetActive(true);
        PlayBrowserRootAnimation();
    }

    /// <summary>
    /// The lists are parallel by index: slot i gets detailsPerWorld[i] and perMapMetadata[i], so
    /// perMapMetadata must be at least as long as detailsPerWorld. Subscreen_AllWorlds must also
    /// have at least that many child slots, because GetChild(i) is not bounds-checked.
    /// </summary>
    public void ShowWorldsForPage(List<SteamUGCDetails_t> detailsPerWorld, List<SteamworksManager.UGCMetaData> perMapMetadata, List<string> perMapPreviewURL)
    {
        BrowseButton.SetActive(true);
        WaitingResultsScreenUI.SetActive(false);

        if (detailsPerWorld == null || detailsPerWorld.Count == 0)
        {
            Subscreen_AllWorlds.SetActive(false);
            Subscreen_NoWorlds.SetActive(true);
        }
        else
        {
            Subscreen_AllWorlds.SetActive(true);
            Subscreen_NoWorlds.SetActive(false);

            // Hide all of them first
            for (int i = 0; i < Subscreen_AllWorlds.transform.childCount; i++)
            {
                Subscreen_AllWorlds.transform.GetChild(i).gameObject.SetActive(false);
            }

            // Slots are reused. With eight child slots and three results, for example, all eight
            // are hidden above and only the first three get new data. The stale path and update
            // time are reset so ViewWorld looks them up afresh.
            for (int i = 0; i < detailsPerWorld.Count; i++)
            {
                var uiplaylevel = Subscreen_AllWorlds.transform.GetChild(i).GetComponent<UIPlayLevel>();
                uiplaylevel.LevelType = PlayLevelId.SteamWorld;
                uiplaylevel.WorldPath = string.Empty;
                uiplaylevel.LastUpdateTime = DateTime.MinValue;
                uiplaylevel.MetaData = perMapMetadata[i];
                uiplaylevel.MapDetails = detailsPerWorld[i];
                uiplaylevel.DeleteButton.SetActive(false);
                uiplaylevel.TitleText.text = detailsPerWorld[i].m_rgchTitle;
            }
        }

        // A null list counts as zero items here.
        PageController.PrepareAndShow(Subscreen_AllWorlds.transform, detailsPerWorld == null ? 0 : detailsPerWorld.Count);

        PlayBrowserRootAnimation();
    }

    /// <summary>
    /// Acts on the current Steam state, read fresh, so the action matches the label Update last
    /// drew.
    /// </summary>
    public void OnDownloadPlayActiveMap()
    {
        var state = SteamworksBrowser.Instance.GetItemState(ViewingWorldRef.MapDetails.m_nPublishedFileId);
        if (state.HasFlag(EItemState.k_EItemStateSubscribed))
        {
            switch (GetPlayState(state))
            {
                case ItemPlayStateId.Play:
                    if (string.IsNullOrEmpty(ViewingWorldRef.WorldPath)) // No path -> check again
                    { SteamworksBrowser.Instance.IsItemInstalled(ViewingWorldRef.MapDetails.m_nPublishedFileId, out ViewingWorldRef.WorldPath, out ViewingWorldRef.LastUpdateTime); };

                    if (!string.IsNullOrEmpty(ViewingWorldRef.WorldPath))
                    {
                        // The world is loaded only when an install path exists: the previous scene
                        // is recorded, world.bytes becomes the active level, and UIElderScreen
                        // takes over with this world's title.
                        PlayerProfile.PreviousScene = PlayerProfile.SceneId.Steamworld;
                        // Reads world.bytes from the install folder into memory; a missing file
                        // throws here.
                        PlayerProfile.ActiveLevelBytes = File.ReadAllBytes(Path.Combine(ViewingWorldRef.WorldPath, "world.bytes"));
                        UIElderScreen.Instance.SelectedQuestTitle.OverrideText(ViewWorld_Title.text);
                        UIElderScreen.Instance.IsSteamWorld = true;
                        UIElderScreen.Instance.Hide(true);
                    }
                    break;
                case ItemPlayStateId.RequiresUpdating:  // Outdated -> download latest
                    SteamworksBrowser.Instance.DownloadWorldToPlay(ViewingWorldRef.MapDetails.m_nPublishedFileId);
                    break;
                // Downloading, waiting and unknown states do nothing, so pressing the button
                // mid-download has no effect.
                case ItemPlayStateId.Downloading:
                    break;
                case ItemPlayStateId.WaitingForDownload:
                    break;
                case ItemPlayStateId.Unknown:
                    break;
            }
        }
        else  // Not subscribed yet
        {
            SteamworksBrowser.Instance.Subscribe(ViewingWorldRef.MapDetails.m_nPublishedFileId); // Subscribe first
            // Subscribe and download are both requested in a single press.
            SteamworksBrowser.Instance.DownloadWorldToPlay(ViewingWorldRef.MapDetails.m_nPublishedFileId);
        }
    }

    public void OnInstallItem()
    {
    }

    /// <summary>
    /// Only unsubscribes; Update hides the uninstall button once Steam no longer reports the
    /// Subscribed flag.
    /// </summary>
    public void OnUninstallItem()
    {
        SteamworksBrowser.Instance.Unsubscribe(ViewingWorldRef.MapDetails.m_nPublishedFileId);
    }
}
