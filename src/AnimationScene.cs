/*
 * Runs the title and menu scene. Start waits two frames, saves the virtual camera position, starts
 * menu music and lets SetupMenu choose which UI roots to show for the boot option. It then starts
 * looping DOTween pulses for the point light radii and the prompt's alpha. Demo and normal boots
 * play a short intro with the camera gliding back to the saved position, while the splash boot
 * runs its own timed sequence. Every looping tween goes into ToDestroyTweens so OnDestroy can kill
 * it. In a demo boot a click, Space, Return or gamepad button launches the demo map and disables
 * this component so Update stops reading input.
 */
using DG.Tweening;
using Steamworks;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using TMPro;
using System.Collections;
using System.Collections.Generic;
public class AnimationScene : SingletonMonoBehaviour<AnimationScene>
{
    public enum OnBoardId
    {
        CloudSync,                                      // 0                              
        WaitingToPressButton,                           // 1
        WaitingToLoadAsyncProfiles,                     // 2
    }

    /// <summary>
    /// Starts as WaitingToPressButton; SetupMenu sets it again on gamepad boots.
    /// </summary>
    public OnBoardId OnBoardState { get; private set;} = OnBoardId.WaitingToPressButton;

    private bool IsFirstTime = true;

    public Transform VirtualCameraRef;
    public Transform CameraRef;
    public float CameraStartZ;
    public float CameraFinalZ;
    public float CameraDurationZ;
    public TextMeshPro PressStartKey;
    public SpineAnimation SpineRef;
    public AudioClip[] RoarSFX;
    public GameObject ButtonWishlistNow;
    public GameObject ButtonJoinDiscord;
    public GameObject WishlistNowRoot;
    public GameObject PressStartKeyRoot;
    public GameObject Menu3DButtonsRoot;
    public AudioSource RoarSourceRef;
    public AudioSource EnterSourceRef;

    public GameObject LoadingIndicatorRoot;
    public GameObject LoadingRotationRoot;

    private static bool HasSyncedWithCloudOnce = false;
    private Vector3 CameraSavedPosition;

    public AudioSource EnterSceneSFX1;
    public AudioSource WishListnowSFX;
    public AudioSource OutroSFX;

    /// <summary>
    /// Light pulse stuff
    /// </summary>
    public Light2D PointLightRef;
    public float PulseMin;
    public float PulseMax;
    public float PulseDuration = 1;
    public float PulseInsideMin;
    public float PulseInsideMax;
    public float PulseInsideDuration = 1;

    public QuestDatabase.LevelData GamesComMap;

    /// <summary>
    /// Seeds RNG with a random value from 0 to int.MaxValue - 2, since the integer Random.Range
    /// excludes its upper bound.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        RNG.Initialize(UnityEngine.Random.Range(0, int.MaxValue - 1));
    }

    /// <summary>
    /// Saves CameraSavedPosition before SetupMenu runs, because the splash sequence that SetupMenu
    /// starts moves the camera relative to that saved position.
    /// </summary>
    private IEnumerator Start()
    {
        yield return null;
        yield return null;
        CameraSavedPosition = VirtualCameraRef.transform.position;
        
        if (SingletonMonoBehaviour<AudioSoundtrack>.Instance != null)
        {
            SingletonMonoBehaviour<AudioSoundtrack>.Instance.PlayMenuHeroCamp();
        }

        yield return StartCoroutine(SetupMenu());
        StartCoroutine(PlayLightInner());
        StartCoroutine(PlayLight());

        float colorAlpha = 0.5f;
        // Fades the press-start text between alpha 0.5 and 1, taking 1 second each way and looping
        // forever.
        ToDestroyTweens.Add(DOTween.To(() => colorAlpha, x => colorAlpha = x, 1, 1).SetEase(Ease.InOutSine)
                                    .SetLoops(-1, LoopType.Yoyo)
                                    .OnUpdate(delegate
                                    {
                                        Color c = PressStartKey.color;
                                        c.a = colorAlpha;
                                        PressStartKey.color = c;
                                    }));

        yield return null;

        // The splash boot plays its own intro from SetupMenu, so the demo intro and the zoom-out
        // run only for the other boot options.
        if (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption                    != GameBoot.GameBootOptions.SplashAnimation)
        {
            StartCoroutine(PlayDemoIntroSequence());
            DoStartingZoomOut();
        }

        SingletonMonoBehaviour<RichPresenceManager>.Instance.SetPresence(PresenceId.Menu, null);
    }

    /// <summary>
    /// Demo and SplashAnimation boots set up their own roots and leave before the gamepad check.
    /// Every other boot shows the press-start prompt on gamepad builds and the 3D menu buttons
    /// otherwise.
    /// </summary>
    private IEnumerator SetupMenu()
    {
        yield return null;

        switch (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption)
        {
            case GameBoot.GameBootOptions.Demo:
            {
                ButtonWishlistNow.SetActive(true);
                ButtonJoinDiscord.SetActive(true);
                PressStartKeyRoot.SetActive(true);

                yield break;
            }

            case GameBoot.GameBootOptions.SplashAnimation:
            {
                WishlistNowRoot.SetActive(true);
                Menu3DButtonsRoot.SetActive(false);

                StartCoroutine(PlayVideoAnimationSequence());
                yield break;
            }
        }

        bool isGamepad = SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion();

        if (isGamepad)
        {
            if (SingletonMonoBehaviour<GamepadManager>.Instance.PressedButtonOnce == false)
            {
                OnBoardState = OnBoardId.WaitingToPressButton;
                PressStartKeyRoot.SetActive(true);
            }
            else
            {
                OnBoardState = OnBoardId.WaitingToPressButton;
                PressStartKeyRoot.SetActive(true);
            }
        }
        else
        {
            PressStartKeyRoot.SetActive(false);
            Menu3DButtonsRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Kills the infinite tweens first; otherwise they would keep running their update delegates
    /// against this scene's destroyed components.
    /// </summary>
    protected override void OnDestroy()
    {
        for (int i = 0; i < ToDestroyTweens.Count; i++)
        {
            ToDestroyTweens[i].Kill();
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Holds only the infinite looping tweens started by this component: the prompt alpha and the
    /// two light radii.
    /// </summary>
    private List<DG.Tweening.Tweener> ToDestroyTweens = new List<Tweener>();

    /// <summary>
    /// Keeps both scene audio sources at the current sound volume setting every frame, so changes
    /// made in the options take effect at once.
    /// </summary>
    private void Update()
    {
        RoarSourceRef.volume = SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolume;
        EnterSourceRef.volume = SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolume;
        
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == false)
        {
            // Each Escape press closes only the first visible panel, checked in this order:
            // creator maps, new map, options, profiles.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (SingletonMonoBehaviour<UICreatorMaps>.Instance.IsVisible())
                {
                    SingletonMonoBehaviour<UICreatorMaps>.Instance.Hide(true);
                    return;
                }

                if (SingletonMonoBehaviour<UICreatorNewMap>.Instance.IsVisible())
                {
                    SingletonMonoBehaviour<UICreatorNewMap>.Instance.Hide(true);
                    return;
                }

                if (SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible())
                {
                    SingletonMonoBehaviour<OptionsManager>.Instance.Hide();
                    return;
                }

                if (SingletonMonoBehaviour<UIProfiles>.Instance.IsVisible())
                {
                    SingletonMonoBehaviour<UIProfiles>.Instance.Hide(true);
                    return;
                }
            }
        }

        // Clicks over UI are left to the UI, so they don't also launch the demo.
        if (Helper.IsMouseOverUI())
        {
            return;
        }

        switch (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption)
        {
            case GameBoot.GameBootOptions.Demo:
            {
                if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
                {
                    LaunchDemo();
                    AnimateExitingDemoScreen();
                }

                break;
            }
        }
    }

    /// <summary>
    /// In a demo boot any gamepad button launches the demo, as a click does in Update; in other
    /// boots it opens the profiles screen.
    /// </summary>
    public void OnGamepadActivatedWithButton(GamepadInput gamepad)
    {
        switch (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption)
        {
            case GameBoot.GameBootOptions.Demo:
            {
                LaunchDemo();
                AnimateExitingDemoScreen();
                break;
            }

            default:
            {
                SingletonMonoBehaviour<UIProfiles>.Instance.Show();
                break;
            }
        }
    }

    /// <summary>
    /// Disabling the component stops Update, so a second click or key press can't launch the demo
    /// twice while the camera moves 3 units forward over 0.8 seconds.
    /// </summary>
    public void AnimateExitingDemoScreen()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIMagicClick);
        enabled = false;
        Vector3 zoomOutPosition = VirtualCameraRef.transform.position + VirtualCameraRef.transform.forward * 3;
        VirtualCameraRef.DOMove(zoomOutPosition, 0.8f).SetEase(Ease.InOutSine);
    }

    /// <summary>
    /// Puts the camera 3 units ahead of the saved position along its forward axis, then tweens it
    /// back over 1 second, so it always ends at CameraSavedPosition.
    /// </summary>
    private void DoStartingZoomOut()
    {
        VirtualCameraRef.transform.position = CameraSavedPosition;

        Vector3 zoomOutPosition = VirtualCameraRef.transform.position + VirtualCameraRef.transform.forward * 3;
        VirtualCameraRef.transform.position = zoomOutPosition;
        VirtualCameraRef.DOMove(CameraSavedPosition, 1f).SetEase(Ease.InOutSine);
    }

    /// <summary>
    /// Timeline: the entry sound plays at once; after 2 seconds the spell cast and outro start and
    /// the roar follows 0.2 seconds later.
    /// </summary>
    private IEnumerator PlayDemoIntroSequence()
    {
        EnterSceneSFX1.Play();

        yield return new WaitForSeconds(2);

        SpineRef.PlayCastSpell();
        StartCoroutine(PlaySource(RoarSourceRef, 0.2f));
        StartCoroutine(PlaySource(OutroSFX, 0));
    }

    /// <summary>
    /// Timeline from start: 0 s entry sound and camera glide; 2 s wishlist panel rises from y -36.7
    /// to -20.6 in 0.4 s; 4 s spell cast, outro, roar at 4.2 s; 6.4 s camera pushes 3 units forward
    /// over 0.8 s and the loading manager is shown.
    /// </summary>
    private IEnumerator PlayVideoAnimationSequence()
    {
        VirtualCameraRef.transform.position = CameraSavedPosition;

        DoStartingZoomOut();

        float nextY = -20.6f;

        WishlistNowRoot.transform.position = new Vector3(0, -36.7f, 0);

        EnterSceneSFX1.Play();

        yield return new WaitForSeconds(2);

        WishlistNowRoot.transform.DOMove(new Vector3(0, nextY, 0), 0.4f).SetEase(Ease.OutBack);

        yield return new WaitForSeconds(2);

        SpineRef.PlayCastSpell();
        StartCoroutine(PlaySource(RoarSourceRef, 0.2f));
        StartCoroutine(PlaySource(OutroSFX, 0));

        yield return new WaitForSeconds(2.4f);
        Vector3 zoomOutPosition = VirtualCameraRef.transform.position + VirtualCameraRef.transform.forward * 3;
        VirtualCameraRef.DOMove(zoomOutPosition, 0.8f).SetEase(Ease.InOutSine);

        SingletonMonoBehaviour<LoadingManager>.Instance.Show(false);
    }

    /// <summary>
    /// Lets one coroutine start several sounds at different offsets without blocking the caller.
    /// </summary>
    private IEnumerator PlaySource(AudioSource source, float delay)
    {
        yield return new WaitForSeconds(delay);
        source.Play();
    }

    /// <summary>
    /// Waits a frame, then loops the outer radius between PulseMin and PulseMax over PulseDuration
    /// each way; angle holds the current radius.
    /// </summary>
    private IEnumerator PlayLight()
    {
        yield return null;
        
        float angle = PulseMin;
        ToDestroyTweens.Add(DOTween.To(() => angle, x => angle = x, PulseMax, PulseDuration).SetEase(Ease.InOutSine)
                                   .SetLoops(-1, LoopType.Yoyo)
                                   .OnUpdate(delegate { PointLightRef.pointLightOuterRadius = angle; }));
        
                                   
    }


    /// <summary>
    /// Works like PlayLight, but for the inner radius, using the PulseInside values.
    /// </summary>
    private IEnumerator PlayLightInner()
    {
        yield return null;

        float angle = PulseInsideMin;
        ToDestroyTweens.Add(DOTween.To(() => angle, x => angle = x, PulseInsideMax, PulseInsideDuration).SetEase(Ease.InOutSine)
                                   .SetLoops(-1, LoopType.Yoyo)
                                   .OnUpdate(delegate { PointLightRef.pointLightInnerRadius = angle; }));
    }

    /// <summary>
    /// CTAs
    /// </summary>

    public void LaunchDemo()
    {
        // Creates a new profile, gives it progress on GamesComMap and loads that map's bytes as
        // the active level. The loop below takes the first three unlocked heroes, so the new
        // profile must have at least three, and each hero is tagged with the local Steam user ID
        // before the game scene loads.
        PlayerProfile.PreviousScene = PlayerProfile.SceneId.Demo;

        SingletonMonoBehaviour<PlayerProfile>.Instance.NewProfile(99);
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.AddNewQuestProgress(GamesComMap);

        PlayerProfile.ActiveLevelBytes = GamesComMap.AssetRef.bytes;
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId = GamesComMap.UniqueId;

        for (int i = 0; i < 3; ++i)
        {
            var hm = new HeroCamp.StartingHeroData();
            HeroCamp.SelectedStartingHeroes[i] = hm;
            HeroCamp.SelectedStartingHeroes[i].HeroData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.UnlockedHeroes[i];
            HeroCamp.SelectedStartingHeroes[i].PlayerId = SteamUser.GetSteamID();
        }

        SingletonMonoBehaviour<SceneLoader>.Instance.LoadGameFromDemo();
    }

    /// <summary>
    /// Opens the Steam overlay on this app's store page, using the app ID reported by the Steam
    /// client.
    /// </summary>
    public void WishlistNow()
    {
        SteamFriends.ActivateGameOverlayToStore(SteamUtils.GetAppID(), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
    }

    /// <summary>
    /// Opens the invite link in the system's default browser.
    /// </summary>
    public void JoinDiscord()
    {
        Application.OpenURL("https://discord.gg/EXAMPLE");
    }
}
