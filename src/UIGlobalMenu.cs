/*
 * Runs the in-game pause menu as a singleton overlay. Show picks which buttons are active from the
 * scene singletons that exist (Game, HeroCamp, Creator, IntroManager), from whether this is a
 * gamepad build, and from the boot option, then fades in RootScreen. Most handlers hide the menu
 * and open another screen. Handlers that leave the scene or quit first ask through
 * UIGlobalMessageBox, and the scene change happens in the matching OnConfirm callback. Awake must
 * run before Show, because it caches the fader state that Show restores. Gamepad navigation works
 * over the active children of RootButtonsLayout only.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Assets.SimpleLocalization.Scripts;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using static PlayerProfile;
using static UIScreenFader;

/// <summary>
/// Lives once per scene as SingletonMonoBehaviour&lt;UIGlobalMenu&gt;; several handlers reach it
/// through Instance, which is this object when only one exists.
/// </summary>
public class UIGlobalMenu : SingletonMonoBehaviour<UIGlobalMenu>
{
    public GameObject RootScreen;

    public GameObject ExitButton;
    public GameObject QuitToMenuButton;
    public GameObject AbandonMenuButton;
    public GameObject RestartQuestMenuButton;

    public GameObject MultiplayerButton;
    public GameObject SetupControllerButton;
    public GameObject FeedbackButton;
    public GameObject SteamworksEditWorldsButton;
    public GameObject TestMapButton;
    public GameObject ControlsButton;
    public GameObject CreatorHelpButton;

    public Transform RootButtonsLayout;
    public GameObject CloseButton_X;

    /// <summary>
    /// Snapshot of RootScreen's objects, taken once in Awake and handed back to PrepareToFadeIn on
    /// every Show, so each fade-in starts from the same state.
    /// </summary>
    List<StoredUIObject> CachedStoredObjects = new List<StoredUIObject>();

    /// <summary>
    /// Index into the list of active buttons rebuilt on each input, not into every child of
    /// RootButtonsLayout.
    /// </summary>
    [Header("Debug")]
    public int SelectorIndexForGamepad;

    protected override void Awake()
    {
        base.Awake();
        // Captured at Awake, before any fade has changed the objects, so the snapshot holds their
        // state as authored.
        RootScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(RootScreen, CachedStoredObjects);
    }

    public bool IsVisibleAndInteractive()
    {
        // False while a fade in or out is still running, even though RootScreen is already active.
        return (RootScreen.activeSelf) && (!RootScreen.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade());
    }
    public bool IsVisible()
    {
        return RootScreen.activeSelf;
    }
    public void Show(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }		

        // The root is activated before PrepareToFadeIn and FadeIn so the fader works on an active
        // hierarchy.
        RootScreen.gameObject.SetActive(true);
        RootScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(RootScreen, CachedStoredObjects);
        RootScreen.GetComponent<UIScreenFader>().FadeIn(true);

        // Read once here and reused below for the feedback, exit, multiplayer, selector and
        // close-button choices.
        bool isGamepad = SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion();

        // Quit game control
        if (SingletonMonoBehaviour<Game>.Instance != null || SingletonMonoBehaviour<IntroManager>.Instance)
        {
            // Abandon appears during a quest (Game) or the intro; in the intro, confirming it
            // calls ExitIntro rather than leaving a quest.
            AbandonMenuButton.SetActive(true);
        }
        else
        {
            AbandonMenuButton.SetActive(false);
        }
        // Restart is hidden each time the menu opens, whatever the scene.
        RestartQuestMenuButton.SetActive(false);

        if (SingletonMonoBehaviour<HeroCamp>.Instance != null || SingletonMonoBehaviour<Creator>.Instance != null || SingletonMonoBehaviour<IntroManager>.Instance)
        {
            // Quit to menu is offered from the hero camp, the creator or the intro, but not from
            // inside a Game scene.
            QuitToMenuButton.SetActive(true);
        }
        else
        {
            QuitToMenuButton.SetActive(false);
        }

        // Feedback
        if ((isGamepad) || (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption != GameBoot.GameBootOptions.Demo))
        {
            // Feedback shows only in the Demo boot option on a non-gamepad build, and then only in
            // the hero camp or a game; for example, a gamepad build in Demo mode hides it.
            FeedbackButton.SetActive(false);
        }
        else
        {
            if ((SingletonMonoBehaviour<HeroCamp>.Instance != null) || (SingletonMonoBehaviour<Game>.Instance != null))
            {
                FeedbackButton.SetActive(true);
            }
            else
            {
                FeedbackButton.SetActive(false);
            }
        }

        // Editing worlds through Steamworks is available only in the creator.
        SteamworksEditWorldsButton.SetActive(SingletonMonoBehaviour<Creator>.Instance != null);

        // Exit game control
        if ((isGamepad) && (!SingletonMonoBehaviour<GameBoot>.Instance.IsRunningOnSteamDeck()) && (!SingletonMonoBehaviour<GameBoot>.Instance.PrefersGamepadOnPC()))
        {
            // Gamepad builds hide Exit unless they run on a Steam Deck or a PC that prefers a
            // gamepad. Every build also hides it in the creator and the intro, where the menu
            // offers Quit to menu instead.
            ExitButton.SetActive(false);
        }
        else
        {
            if ((SingletonMonoBehaviour<Creator>.Instance != null) || (SingletonMonoBehaviour<IntroManager>.Instance != null))
            {
                ExitButton.SetActive(false);
            }
            else
            {
                ExitButton.SetActive(true);
            }
        }

        // Test map, like creator help below, only makes sense with a Creator in the scene.
        TestMapButton.SetActive(SingletonMonoBehaviour<Creator>.Instance != null);

        // Multiplayer control
        if (isGamepad)
        {
            // On gamepad builds multiplayer means local hero selection during a game, and it is
            // hidden on a Steam Deck.
            MultiplayerButton.SetActive((SingletonMonoBehaviour<Game>.Instance != null) && (!SingletonMonoBehaviour<GameBoot>.Instance.IsRunningOnSteamDeck()));
        }
        else
        {
            // On mouse builds the button shows outside the creator and the intro; OnMultiplayer
            // then opens the lobby only in the hero camp.
            MultiplayerButton.SetActive((SingletonMonoBehaviour<Creator>.Instance == null) && (SingletonMonoBehaviour<IntroManager>.Instance == null));
        }

        CreatorHelpButton.SetActive(SingletonMonoBehaviour<Creator>.Instance != null);

        // Controls and controller setup stay hidden whenever the menu opens.
        ControlsButton.SetActive(false);
        SetupControllerButton.SetActive(false);

        if (isGamepad)
        {
            // The set of active buttons just changed, so the highlight restarts on the first
            // active one.
            SelectorIndexForGamepad = 0;
            RefreshSelectors(SelectorIndexForGamepad, FindActiveChildren());

            // Gamepad users close with B or START, so the clickable X is hidden for them.
            CloseButton_X.SetActive(false);
        }
        else
        {
            CloseButton_X.SetActive(true);
        }
    }

    public void OnCreatorHelp()
    {
        // Hides first so the help screen is the only overlay left.
        Hide();
        SingletonMonoBehaviour<UICreatorHelpScreen>.Instance.Show(true);
    }
    public void OnControls()
    {
        Hide();

        SingletonMonoBehaviour<UIControlsScreen>.Instance.Show(true);
    }
    public void OnTestMap()
    {
        SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();
        SingletonMonoBehaviour<CreatorInput>.Instance.OnTestLevel();  
    }
    public void OnSteamworks()
    {
        SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();
        SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.Show();
    }
    public void Hide(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        // Only starts a fade-out; IsVisible keeps returning true until the fader deactivates
        // RootScreen.
        RootScreen.GetComponent<UIScreenFader>().FadeOut(true);
    }
    public void OnOptions()
    {
        SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();
        OptionsManager.Instance.Show();
    }

    public void OnAbandon()
    {
        // A null no-callback means declining just closes the dialog and leaves this menu open
        // behind it.
        SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Show(LocalizationManager.Localize("Menu.ConfirmExit"), OnConfirmAbandon, null);
    }

    public void OnFeedback()
    {
        SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();
        FeedbackSystem.Instance.Show(true);
    }

    void OnConfirmAbandon()
    {
        // Checks in priority order: the intro, then a test play started from the creator or the
        // demo (PreviousScene, brought in by the static import of PlayerProfile), and otherwise a
        // real quest that is abandoned.
        if (IntroManager.Instance)
        {
            IntroManager.Instance.ExitIntro();
        }
        else if (PreviousScene == SceneId.Creator)
        {
            // PreviousScene is set to Game before loading, so the scene being loaded can tell it
            // came from a game.
            PreviousScene = SceneId.Game;
            SceneLoader.Instance.LoadCreatorFromGame();      
        }
        else
        if (PreviousScene == SceneId.Demo)
        {
            PreviousScene = SceneId.Game;
            SceneLoader.Instance.LoadDemoFromGame();
        }
        else
        {
            // Coins picked up during this run are taken back out of the pouch, so abandoning keeps
            // none of them.
            SingletonMonoBehaviour<Pouch>.Instance.RemoveCoins(Game.Instance.CoinsCollected);

            // Set dead players as having Death Penalty
            foreach (var item in HeroCamp.SelectedStartingHeroes)
            {
                AssetId id = item.HeroData.Asset_Id;

                if (Game.Instance.IsAllInstancesOfHeroDead(id))
                {
                    UnlockedCharacterData data = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(id);
                    data.HasDeathPenalty = true;
                    data.WellRestedFactor = 0;
                }
            }

            if (UISteamLobby.IsActiveSteamMultiplayer())
            {
                // In an active Steam lobby this sends an Abandon chat message with the local Steam
                // ID and loads no scene here.
                SingletonMonoBehaviour<SteamLobby>.Instance.SendChat(SteamLobbyMessageId.Abandon, "0", SteamUser.GetSteamID());
            }
            else
            {
                PreviousScene = SceneId.Game;
                SceneLoader.Instance.LoadHeroCampFromGame();
            }            
        }

        // Runs after every branch above, so queued messages stop whatever path was taken.
        if (MessageSystem.Instance)
        {
            MessageSystem.Instance.StopAllMessages();
        }

        // Hide runs last, after the scene load has already been requested.
        SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();
    }

    public void OnQuitToMenu()
    {
        SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Show(LocalizationManager.Localize("Menu.ConfirmExit"), OnConfirmQuitToMainMenu, null);
    }
    /// <summary>
    /// Checks HeroCamp, then Creator, then Game, then IntroManager. If none of them exists, the
    /// menu only hides and nothing loads.
    /// </summary>
    void OnConfirmQuitToMainMenu()
    {
        SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();

        if (HeroCamp.Instance)
        {
            // In the hero camp the lobby is closed before the menu loads, and the profile is
            // flagged as changed.
            if (SteamLobby.Instance.IsInLobby())
            {
                UISteamLobby.Instance.OnCloseLobby();
            }
            PreviousScene = SceneId.HeroCamp;
            PlayerProfile.Instance.MarkAsChanged();
            SceneLoader.Instance.LoadMenuFromHeroCamp();
        }
        else if (Creator.Instance)
        {
            PreviousScene = SceneId.Creator;
            // The creator's work is saved before the scene is replaced.
            Creator.Instance.SaveNow();
            SceneLoader.Instance.LoadMenuFromCreator();           
        }
        else if (Game.Instance)
        {
            PreviousScene = SceneId.Game;          
            SceneLoader.Instance.LoadMenuFromGame();

            // Here the menu load is requested before the lobby is closed, the reverse of the hero
            // camp order.
            if (SteamLobby.Instance.IsInLobby())
            {
                UISteamLobby.Instance.OnCloseLobby();
            }
        }
        else if (IntroManager.Instance)
        {
            PreviousScene = SceneId.Intro;
            SceneLoader.Instance.LoadMenuFromIntro();
        }
    }

    public void OnRestartQuest()
    {
        SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Show(LocalizationManager.Localize("Menu.ConfirmExit"), OnConfirmRestart, null);
    }
    void OnConfirmRestart()
    {
        // Forfeits this run's coins like an abandon, but it leaves dead heroes without the death
        // penalty.
        SingletonMonoBehaviour<Pouch>.Instance.RemoveCoins(Game.Instance.CoinsCollected);

        SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();
        SceneLoader.Instance.ReloadGame();
    }

    public void OnExitGame()
    {
        SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Show(LocalizationManager.Localize("Menu.ConfirmExit"), OnConfirmExit, null);
    }

    public void OnSetupController()
    {
        OptionsManager.Instance.OnSwitchController();
    }
    public void OnHelp()
    {
    }

    public void OnMultiplayer()
    {
        // Gamepad builds start local hero selection at once. Mouse builds open the Steam lobby
        // only from the hero camp.
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            Hide();
            SingletonMonoBehaviour<GameGamepadInput>.Instance.StartSelectHeroProcess();
        }
        else
        {
            if (HeroCamp.Instance)
            {
                SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();                
                SingletonMonoBehaviour<UISteamLobby>.Instance.Show();
            }
            else
            {
                // Shows an info box in back-button mode with no callbacks, so dismissing it does
                // nothing else.
                SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Show(LocalizationManager.Localize("Menu.MultiplayerAvailableInHerocamp"), null, null, true);
            }
        }
    }

    private void OnConfirmExit()
    {
        Application.Quit();
    }

    #region "Gamepad"

    /// <summary>
    /// A presses the highlighted button by sending its EventTrigger a synthetic pointer click. B
    /// and START close the menu. Up and down wrap around. With 4 active buttons, up from 0 gives
    /// (0-1+4)%4 = 3, and down from 3 gives (3+1)%4 = 0.
    /// </summary>
    public void HandleInputForGamepad(GamepadButtonId buttonId)
    {
        // Rebuilt on every press, so the index always refers to the buttons that are active right
        // now.
        List<Transform> activeChildren = FindActiveChildren();

        switch (buttonId)
        {
            case GamepadButtonId.A_or_CROSS:
                activeChildren[SelectorIndexForGamepad].GetComponentInChildren<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));
                break;

            case GamepadButtonId.B_or_CIRCLE:
            case GamepadButtonId.START:
                Hide();
                break;

            case GamepadButtonId.DPAD_UP:
            case GamepadButtonId.LEFTSTICK_UP:
                {
                    SelectorIndexForGamepad = (SelectorIndexForGamepad - 1 + activeChildren.Count) % activeChildren.Count;
                    RefreshSelectors(SelectorIndexForGamepad, activeChildren);
                }
                break;

            case GamepadButtonId.DPAD_DOWN:
            case GamepadButtonId.LEFTSTICK_DOWN:
                {
                    SelectorIndexForGamepad = (SelectorIndexForGamepad + 1) % activeChildren.Count;
                    RefreshSelectors(SelectorIndexForGamepad, activeChildren);
                }
                break;
        }
    }

    /// <summary>
    /// Tests activeSelf, so a child counts when its own flag is on. Hierarchy order gives the
    /// navigation order.
    /// </summary>
    List<Transform> FindActiveChildren()
    {
        List<Transform> activeChildren = new List<Transform>();

        for (int i = 0; i < RootButtonsLayout.childCount; i++)
        {
            if (RootButtonsLayout.GetChild(i).gameObject.activeSelf)
            {
                activeChildren.Add(RootButtonsLayout.GetChild(i));
            }
        }

        return activeChildren;
    }
    /// <summary>
    /// Lights only the selector at index. Children without a UIGamepadSelector are skipped, but
    /// they still take up an index.
    /// </summary>
    void RefreshSelectors(int index, List<Transform> activeChildren)
    {
        for (int i = 0; i < activeChildren.Count; i++)
        {
            var selector = activeChildren[i].GetComponentInChildren<UIGamepadSelector>();

            if (selector != null)
            {
                selector.SetState(i == index);
            }
        }
    }

    #endregion
}
