/*
 * Plays the end-of-match victory or defeat sequence and then moves to the next scene. Show_Victory
 * and Show_Defeat close other open screens, then start a coroutine that waits for
 * CharacterTurnSystem's ActiveEvents to empty, slides each configured AppearingObject in from one
 * side of the screen with DOTween, waits for a continue press, and calls LoadNextScene. The
 * IsAnimating flags block a second start of the same sequence and make IsVisible true while either
 * one runs. They must still be set when LoadNextScene runs, because it picks the victory routes
 * from IsAnimating_Victory. The Debug variants skip both the screen closing and the scene loading,
 * and end on any key.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections;
using NaughtyAttributes;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;

public class VictoryDefeatScreen : SingletonMonoBehaviour<VictoryDefeatScreen> 
{
    //fields
    [Serializable]
    public class StarAppearingSettings
    {
        /// <summary>
        /// Custom easing for the star's slide; Animate_Victory applies it through SetEase after
        /// passing Ease.Unset.
        /// </summary>
        public AnimationCurve StarCurve;
        public float StarAppearingDuration = 0.65f;
        public float StarFadeDuration = 1.1f;
        public Ease StarFadeEase = Ease.OutQuad;

        /// <summary>
        /// Seconds to wait after the star fade starts before moving on to the input wait.
        /// </summary>
        public float BurstDelay = 0.55f;
    }
    [Header("Victory")]
    public StarAppearingSettings StarSettings;

    public Transform Star;
    public ParticleSystem StarsPuff;

    public Transform Root_Victory;

    /// <summary>
    /// Chooses the axis and the sign that AppearFromPosition uses: Left and Right change only x,
    /// while Top and Bottom change only y.
    /// </summary>
    public enum AppearFrom
    {
        Left,
        Right,
        Top,
        Bottom
    }

    [Serializable]
    public class AppearingObject
    {
        public Transform Pivot;
        public AppearFrom SideOfAppearence;
        /// <summary>
        /// Added to the screen edge to give the resting coordinate on either side, so a positive
        /// value always moves it right or up.
        /// </summary>
        public float RelativeToSideOfAppearenceScreenMargin;
        /// <summary>
        /// Scales the sprite's half-size when placing the start point beyond the edge; at 1 the
        /// start lies one half-width past the edge.
        /// </summary>
        public float ExtentMultiplier = 1;
    }
    /// <summary>
    /// Three objects, then the rest, with the star's object last; needs at least four entries.
    /// </summary>
    public AppearingObject[] VictoryObjectsInOrder;

    [Header("Defeat")]
    public Transform Root_Defeat;
    public ParticleSystem FeathersPuff;
    /// <summary>
    /// The last two entries slide for 1.6 s and the second-to-last one triggers the feathers puff;
    /// needs at least two entries.
    /// </summary>
    public AppearingObject[] DefeatObjectsInOrder;

    [Header("Debug")]
    public bool IsAnimating_Victory;
    public bool IsAnimating_Defeat;

    /// <summary>
    /// Created once and reused by both sequences, so no new wait object is allocated on each run.
    /// </summary>
    private YieldInstruction DelayBeforeCanContinuing = new WaitForSeconds(1.6f);

    public bool IsVisible()
    {
        return IsAnimating_Defeat || IsAnimating_Victory;
    }

    [Button]
    void Debug_Victory()
    {
        // Ignored while a victory runs, so a second coroutine cannot reset the same objects
        // halfway through.
        if(IsAnimating_Victory) return;

        StartCoroutine(Animate_Victory(true));
    }
    public void Show_Victory()
    {
        if(IsAnimating_Victory) return;

        HideActiveUIScreens();

        StartCoroutine(Animate_Victory(false));
    }

    /// <summary>
    /// Animate the victory sequence.
    /// </summary>
    /// <returns>The enumerator.</returns>
    private IEnumerator Animate_Victory(bool debugMode = false)
    {
        // Set before the event wait, so IsVisible is already true and repeated Show calls are
        // ignored during that wait.
        IsAnimating_Victory = true;

        // Wait special events ending:
        while(CharacterTurnSystem.Instance.ActiveEvents.Count > 0) yield return null;

        // Enable the root:
        Transform root = Root_Victory;
        AppearingObject[] objectsInOrder = VictoryObjectsInOrder;
        // All children start hidden; AppearFromPosition activates each pivot when its slide
        // begins.
        root.gameObject.SetActive(true);
        // The star starts fully transparent and is faded to 1 further down.
        Star.GetComponent<SpriteRenderer>().color = new Color(1,1,1,0);
        for(int i = 0; i < root.childCount; i++)
        {
            root.GetChild(i).gameObject.SetActive(false);
        }

        // Get screen extents:
        var camExtents = WorldCameraManager.Instance.GetExtentInWorldUnitsAtZ(objectsInOrder[0].Pivot);

        // The first three objects slide in 0.1 s apart.
        for(int i = 0; i < 3; i++)
        {
            AppearFromPosition(objectsInOrder[i], camExtents, Ease.OutCubic);
            yield return new WaitForSeconds(0.1f);
        }

        // Covers the rest up to but not including the last entry; with five entries this is index
        // 3 only.
        for(int i = 3; i < objectsInOrder.Length - 1; i++)
        {
            AppearFromPosition(objectsInOrder[i], camExtents, Ease.OutCubic);
            yield return new WaitForSeconds(0.1f);
        }

        // Star appearence animation:
         AppearFromPosition(objectsInOrder[objectsInOrder.Length-1], camExtents, Ease.Unset, StarSettings.StarAppearingDuration).SetEase(StarSettings.StarCurve);   

        // Star fade in and animation:
        Star.GetComponent<SpriteRenderer>().DOFade(1, StarSettings.StarFadeDuration).SetEase(StarSettings.StarFadeEase);
        yield return new WaitForSeconds(StarSettings.BurstDelay);

        yield return null;

        // Wait for user input to continue in debug mode:
        if(debugMode)
        {
            // Debug runs end on any key and never load a scene.
            yield return new WaitUntil(() => Input.anyKeyDown);
        }
        else
        {
            // Input is polled only after this 1.6 s wait, so presses during it do not count.
            yield return (DelayBeforeCanContinuing);
            // Wait for continue input:
            yield return new WaitUntil(ContinueButtonIsPressed);
            // Runs while IsAnimating_Victory is still true, which LoadNextScene needs to take its
            // victory routes.
            LoadNextScene();
            // Keeps the screen up for the loading fade length before disabling it.
            yield return new WaitForSeconds(LoadingManager.Instance.FadeInLength);
        }

        MessageSystem.Instance.StopAllMessages();

        // Disable:
        root.gameObject.SetActive(false);
        IsAnimating_Victory = false;
    }

    [Button]
    void Debug_Defeat()
    {
        if(IsAnimating_Defeat) return;


        StartCoroutine(Animate_Defeat(true));
    }
    public void Show_Defeat()
    {
        if(IsAnimating_Defeat) return;

        HideActiveUIScreens();

        StartCoroutine(Animate_Defeat(false));
    }

    /// <summary>
    /// Animate the defeat sequence.
    /// </summary>
    /// <returns>The enumerator.</returns>
    private IEnumerator Animate_Defeat(bool debugMode = false)
    {
        IsAnimating_Defeat = true;

        // Wait special events ending:
        while(CharacterTurnSystem.Instance.ActiveEvents.Count > 0) yield return null;

        // The sound and the voice start only once the active events have ended.
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.Defeat);
        WizardVoice.Instance.Play(WizardVoice.Instance.GameOver);

        // Enable the root:
        Transform root = Root_Defeat;
        AppearingObject[] objectsInOrder = DefeatObjectsInOrder;
        root.gameObject.SetActive(true);
        for(int i = 0; i < root.childCount; i++)
        {
            root.GetChild(i).gameObject.SetActive(false);
        }

        // Get screen extents:
        var camExtents = WorldCameraManager.Instance.GetExtentInWorldUnitsAtZ(objectsInOrder[0].Pivot);

        // All but the last two slide in together over 1.3 s, with no stagger.
        for(int i = 0; i < objectsInOrder.Length-2; i++)
        {
            AppearFromPosition(objectsInOrder[i], camExtents, Ease.OutQuad, 1.3f);
        }
        // The feathers puff plays when this slide completes.
        AppearFromPosition(objectsInOrder[objectsInOrder.Length-2], camExtents, Ease.OutQuad, 1.6f)
            .OnComplete(PlayFeathersPuff);
        AppearFromPosition(objectsInOrder[objectsInOrder.Length-1], camExtents, Ease.OutQuad, duration:1.6f);

        yield return null;

        // Wait for user input to continue in debug mode:
        if(debugMode)
        {
            yield return new WaitUntil(() => Input.anyKeyDown);
        }
        else
        {
            yield return (DelayBeforeCanContinuing);
            // Wait for continue input:
            yield return new WaitUntil(ContinueButtonIsPressed);
            LoadNextScene();
            yield return new WaitForSeconds(LoadingManager.Instance.FadeInLength);
        }

        MessageSystem.Instance.StopAllMessages();
        
        // Disable:
        root.gameObject.SetActive(false);
        IsAnimating_Defeat = false;
    }

    private void PlayFeathersPuff()
    {
        FeathersPuff.gameObject.SetActive(true);
        FeathersPuff.Play();
    }

    private void LoadNextScene()
    {
        // A Creator origin returns without changing PreviousScene; Demo and every other origin set
        // it to Game before loading.
        if(PlayerProfile.PreviousScene == PlayerProfile.SceneId.Creator)
        {
            PlayerInput.ReturnToCreator();
        }
        else if(PlayerProfile.PreviousScene == PlayerProfile.SceneId.Demo)
        {
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.Game;
            SceneLoader.Instance.LoadMenuFromGame();
        }
        else
        {
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.Game;
            
            if(IsAnimating_Victory)
            {
                // The session's last quest id is compared with fixed ids and with
                // PrefabLibrary.FinalQuestId; the first match in the order final, intro,
                // laboratory, lady, prince sets the intro display mode.
                bool ladyQ = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133965590094005175L;
                bool princeQ = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133959276819770975L;
                bool finalQ = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == PrefabLibrary.FinalQuestId.Id;
                bool laboratoryQ = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133959276819618127L;
                bool introQ = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133891925895138104L;

                if(finalQ)
                {
                    IntroManager.DisplayMode = IntroManager.DisplayType.Outro;
                    SceneLoader.Instance.LoadIntroFromGame();
                }
                else if(introQ)
                {
                    IntroManager.DisplayMode = IntroManager.DisplayType.IntoTheFray;
                    SceneLoader.Instance.LoadIntroFromGame();
                }
                else if(laboratoryQ)
                {
                    IntroManager.DisplayMode = IntroManager.DisplayType.Laboratory;
                    SceneLoader.Instance.LoadIntroFromGame();
                }
                else if(ladyQ)
                {
                    IntroManager.DisplayMode = IntroManager.DisplayType.Lady;
                    SceneLoader.Instance.LoadIntroFromGame();
                }
                else if(princeQ)
                {
                    IntroManager.DisplayMode = IntroManager.DisplayType.Prince;
                    SceneLoader.Instance.LoadIntroFromGame();
                }
                else
                {
                    // A victory on any other quest, and every defeat from a normal game, loads the
                    // hero camp.
                    SceneLoader.Instance.LoadHeroCampFromGame();
                }
            }
            else
            {
                SceneLoader.Instance.LoadHeroCampFromGame();
            }
        }
    }

    /// <summary>
    /// Closes each listed overlay that is open, and hides the hover tooltip by setting its alpha to
    /// zero.
    /// </summary>
    private void HideActiveUIScreens()
    {
        //Hide one-line chat
        if(UIGlobalMessageBox.Instance.IsVisible())
        {
            UIGlobalMessageBox.Instance.Hide(true);
        }
        //Hide chat
        if(UISteamChat.Instance.InputField.gameObject.activeSelf)
        {
            UISteamChat.Instance.ToggleInputField(false);
        }
        // Hide monster screen if visible
        if(UIMonsterScreen.Instance.IsVisible())
        {
            UIMonsterScreen.Instance.Hide(true);
        }
        // Hide hero screen if visible
        if(UIHeroScreen.Instance.IsVisible())
        {
            UIHeroScreen.Instance.Hide(true);
        }
        // Hide options
        if(OptionsManager.Instance.IsVisible())
        {
            OptionsManager.Instance.Hide();
        }
        // Hide pause menu
        if(UIGlobalMenu.Instance.RootScreen.activeSelf)
        {
            UIGlobalMenu.Instance.Hide(false);
        }

        // Ensure hover tooltip is NOT visible
        PlayerInput.Instance.OnHoverTooltip_Root.alpha = 0;
    }

    private bool ContinueButtonIsPressed()
    {
        // Gamepad builds accept A/Cross or B/Circle; otherwise Space, Return or the left mouse
        // button, each only on the frame it goes down.
        if(GameBoot.Instance.IsGamepadVersion())
        {
            return GameGamepadInput.Instance.CurrentGamepadPlaying.WasPressedThisFrame_A_or_CROSS || GameGamepadInput.Instance.CurrentGamepadPlaying.WasPressedThisFrame_B_or_CIRCLE;
        }
        else
        {
            return Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0);
        }
    }

    /// <summary>
    /// Example: Left with hSize 8, bounds.extents.x 2, ExtentMultiplier 1 and margin 1.5 starts at
    /// x = -10 and ends at x = -6.5, with y unchanged.
    /// </summary>
    private Tween AppearFromPosition(AppearingObject appear, (float hSize, float vSize) camExtents, Ease ease = Ease.OutCubic, float duration = 1)
    {
        appear.Pivot.gameObject.SetActive(true);
        // The pivot must have a SpriteRenderer in its children; its world bounds give the
        // half-size.
        var bounds = appear.Pivot.GetComponentInChildren<SpriteRenderer>().bounds;

        var endPos = appear.Pivot.localPosition;
        Vector2 from = appear.Pivot.localPosition;
        switch(appear.SideOfAppearence)
        {
            case AppearFrom.Left:
                endPos.x = -bounds.extents.x * appear.ExtentMultiplier - camExtents.hSize;
                from.x = -camExtents.hSize + appear.RelativeToSideOfAppearenceScreenMargin;
                break;
            case AppearFrom.Right:
                endPos.x = bounds.extents.x * appear.ExtentMultiplier + camExtents.hSize;
                from.x = camExtents.hSize + appear.RelativeToSideOfAppearenceScreenMargin;
                break;
            case AppearFrom.Top:
                endPos.y = bounds.extents.y * appear.ExtentMultiplier + camExtents.vSize;
                from.y = camExtents.vSize + appear.RelativeToSideOfAppearenceScreenMargin;
                break;
            case AppearFrom.Bottom:
                endPos.y = -bounds.extents.y * appear.ExtentMultiplier - camExtents.vSize;
                from.y = -camExtents.vSize + appear.RelativeToSideOfAppearenceScreenMargin;
                break;
        }

        // From(endPos, true) jumps to endPos at once and tweens to from, so endPos is the
        // off-screen start and from is the resting spot.
        return 
            appear.Pivot.DOLocalMove(from, duration)
                .From(endPos, true)
                .SetEase(ease);
    }
}
