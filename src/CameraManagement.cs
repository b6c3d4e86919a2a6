/*
 * Drives a camera rig's local position from right-mouse drag, arrow and WASD keys, screen-edge
 * hover, mouse wheel and two-finger pinch, plus scripted focus, scroll and zoom tweens. Each frame
 * Update gathers input into the target NewScrollingPosition and the zoom pair CameraZoomNext and
 * CameraZoomNow, clamps the result through WorldCameraSceneSetup, and eases the transform toward
 * it. Code that moves the camera directly should use the reset methods, which set the transform,
 * the scroll target and both zoom values together so the follow lerp does not pull the camera
 * back. A TrembleFactor blends Cinemachine noise and field of view toward their tremble maxima.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using NaughtyAttributes;
using Unity.Cinemachine;
using System; 
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Rendering;

/// <summary>
/// Simple camera script that moves the camera around based on mouse
/// and keyboard input.
/// </summary>
public class CameraManagement : SingletonMonoBehaviour<CameraManagement>
{
    #region Private

    /// <summary>
    /// Screen position of the mouse on the previous drag frame; each drag step adds only the
    /// movement since this sample.
    /// </summary>
    private Vector2 lastSampledMousePosition;

    #endregion

    #region State

    // the new scrolling position the camera should go to or arrive at in the next updates
    public Vector2 NewScrollingPosition;

    public bool IsCameraScrollRoomTransition;

    /// <summary>
    /// Right-mouse drag state; after a press the cursor must move more than 10 pixels before
    /// scrolling begins, so a click without movement never pans.
    /// </summary>
    public enum ScrollStateId
    {
        WaitingForScrollInput,
        WaitingForSnapDistance,
        Scrolling
    }

    public ScrollStateId State;

    /// <summary>
    /// Screen position where the right button went down, used to measure the 10-pixel snap
    /// distance.
    /// </summary>
    Vector2 MousePositionAtBeginScroll;

    /// <summary>
    /// Zoom target moved by wheel, pinch and ZoomToPercent; CameraZoomNow eases toward it and
    /// becomes the z of the clamped position. Both start at 0 until a reset method, SetNewDefaults
    /// or a zoom animation sets them from the transform.
    /// </summary>
    private float CameraZoomNext;
    private float CameraZoomNow;

    #endregion

    #region Screen Scroll State
    /// <summary>
    /// When true, no new drag starts, a drag in progress is cancelled and keyboard and edge
    /// scrolling are skipped; zoom input still runs.
    /// </summary>
    public bool IsLocked;

    // if true the camera was being scrolled but then stopped
    public bool WasScrolling;
    #endregion

    #region Default Positions
    /// <summary>
    /// Set only by SetNewDefaults; until then ResetToDefaultPosition moves the camera to the zero
    /// vector.
    /// </summary>
    Vector3 StoredDefaultPosition;
    #endregion

    #region Focus
    [Header("Focus on Skull of Fate")]
    public bool IsFocusedOnSkull;
    public Vector2 LastHeroPos;
    public float LastZoomPercentage;
    #endregion

    #region Settings

    /// <summary>
    /// How fast the camera translates towards its target position.
    /// </summary>
    public float LerpSpeed = 20f;

    /// <summary>
    /// How fast the camera moves from a keyboard (WASD) press.
    /// </summary>
    public float KeyboardScrollingSpeed = 20f;

    /// <summary>
    /// Indexed by the Binding enum values and filled in Awake.
    /// </summary>
    private KeyCode[] KeyBindings = new KeyCode[12];

    public enum Binding
    {
        LookDown,
        LookLeft,
        LookRight,
        LookUp,
        LookDownJoystick,
        LookLeftJoystick,
        LookRightJoystick,
        LookUpJoystick,
        RotatePlus,
        RotateMinus,
        DismissUIScreen,
    }

    /// <summary>
    /// Bounds for CameraZoomNext; UpdateZoom clamps to them outside video builds, and ZoomToPercent
    /// and GetCurrentZoomNormalized map between them and 0..1.
    /// </summary>
    public float MaximumZoom = 8f;

    public float MinimumZoom = 4f;

    public float ZoomSpeedConst = 1f;

    #endregion

    #region Input
    /// <summary>
    /// When false, mouse drag, keyboard and edge scrolling stop; zoom input is not affected.
    /// </summary>
    [System.NonSerialized]
    public bool IsInputEnabled = true;

    public float ScrollSpeed = .1f;
    
    public float LerpSpeedWhileFocusing = 5f;
    /// <summary>
    /// Local position the camera eases to while IsFocusedOnSkull is true, at
    /// LerpSpeedWhileFocusing.
    /// </summary>
    public Vector3 SkullFocusedPosition = new Vector3(3.53f, 1.81f, -35f);
    #endregion

    #region Tremble
    [Header("Tremble Settings")]
    [Range(0, 1)] public float TrembleFactor;
    public float TrembleAcceleration = 5f;
    public float MaxAmplitudeTremble = 2;
    public float MaxFrequencyTremble = 4;
    public float MaxFOVTremble = 70;
    #endregion

    #region Debug   
    [Header("Debug")]
    public CinemachineVirtualCamera VCamRef;
    public CinemachineBasicMultiChannelPerlin CamNoise;
    /// <summary>
    /// Starting values captured in Awake and Start, so focus speed and tremble changes can be
    /// blended back to them.
    /// </summary>
    public float OriginalLerpSpeed;
    public float OriginalAmplitude;
    public float OriginalFrequency;
    public float OriginalFOV;
    /// <summary>
    /// Seconds the cursor has stayed in the edge band; edge scrolling starts once it reaches 0.1,
    /// and it resets as soon as the cursor leaves.
    /// </summary>
    public float TimePassedWithCursorOnScreenEdge;
    #endregion

    #region Effects
    public float ZoomInDistanceEffect = 6;
    public float ZoomOutDistanceEffect = 6;
    public float ZoomInLength = 1;
    public DG.Tweening.Ease ZoomInEase = DG.Tweening.Ease.OutCirc;
    public float ZoomOutLength = 1;
    public DG.Tweening.Ease ZoomOutEase = DG.Tweening.Ease.OutCirc;
    /// <summary>
    /// Set while a zoom tween moves the transform; Update then stops driving the position and keeps
    /// the targets synced to it.
    /// </summary>
    public bool IsPlayingZoomAnimation;
    #endregion

    #region Methods

    /// <summary>
    /// Fills the default key table and records the inspector LerpSpeed so focus moves can later
    /// blend back to it.
    /// </summary>
    protected override void Awake()
    {

        base.Awake();

        KeyBindings[(int)Binding.LookDown] = KeyCode.DownArrow;
        KeyBindings[(int)Binding.LookLeft] = KeyCode.LeftArrow;
        KeyBindings[(int)Binding.LookRight] = KeyCode.RightArrow;
        KeyBindings[(int)Binding.LookUp] = KeyCode.UpArrow;

        KeyBindings[(int)Binding.LookDownJoystick] = KeyCode.S;
        KeyBindings[(int)Binding.LookLeftJoystick] = KeyCode.A;
        KeyBindings[(int)Binding.LookRightJoystick] = KeyCode.D;
        KeyBindings[(int)Binding.LookUpJoystick] = KeyCode.W;

        KeyBindings[(int)Binding.RotatePlus] = KeyCode.KeypadPlus;
        KeyBindings[(int)Binding.RotateMinus] = KeyCode.KeypadMinus;

        KeyBindings[(int)Binding.DismissUIScreen] = KeyCode.Space;

        OriginalLerpSpeed = LerpSpeed;
    }
    
    /// <summary>
    /// Reads the virtual camera from WorldCameraManager, which must exist by now, and stores the
    /// noise gains and field of view that a TrembleFactor of 0 returns to. If there is no noise
    /// component, only the field of view trembles.
    /// </summary>
    void Start()
    {
        VCamRef = SingletonMonoBehaviour<WorldCameraManager>.Instance.VirtualCameraRef;
        CamNoise = VCamRef.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

        if (CamNoise != null)
        {
            OriginalAmplitude = CamNoise.AmplitudeGain;
            OriginalFrequency = CamNoise.FrequencyGain;
        }
        
        OriginalFOV = VCamRef.m_Lens.FieldOfView;
    }


    void Update()
    {

        // While any UI screen is open the whole update is skipped, tremble included, so the camera
        // holds still.
        if (Helper.IsAnyUIScreenActive())
        {
            return;
        }

        // Cleared on every processed frame and set again only on the frame a drag ends.
        WasScrolling = false;

        if (IsPlayingZoomAnimation)
        {
            // Mirrors the tweened transform into the targets so that, when the tween ends, the
            // follow lerp starts from where the animation left the camera.
            NewScrollingPosition = transform.localPosition;
            CameraZoomNow = CameraZoomNext = transform.localPosition.z;            
        }
        else
        {

            // focus camera on action skull position
            if (IsFocusedOnSkull)
            {
                // Skull focus bypasses zoom, input and scene clamping and eases straight to the
                // fixed position.
                transform.localPosition = Vector3.Lerp(transform.localPosition, SkullFocusedPosition, Time.deltaTime * LerpSpeedWhileFocusing);
            }
            else
            {
                UpdateZoom();

                switch (State)
                {
                    // for mouse

                    // WaitingForScrollInput
                    //   |
                    //   |--> MouseDown --> WaitingSnapDistance
                    //                        |
                    //                        |--> MouseUp ---> WaitingForScrollInput
                    //                        |
                    //                        |--> MouseMoved --> Scrolling
                    //
                    // Scrolling
                    //   |
                    //   |--> MouseUp --> WaitingForScrollInput


                    case ScrollStateId.WaitingForScrollInput:
                        if (!IsLocked && Input.GetMouseButtonDown(1) && IsInputEnabled)
                        {
                            // A null EventSystem counts as no UI; otherwise the drag starts only
                            // when the pointer is not over a UI element and nothing is selected.
                            if (EventSystem.current == null || (!EventSystem.current.IsPointerOverGameObject() && EventSystem.current.currentSelectedGameObject == null))
                            {
                                MousePositionAtBeginScroll = Input.mousePosition;
                                State = ScrollStateId.WaitingForSnapDistance;
                            }
                        }
                        break;

                    case ScrollStateId.WaitingForSnapDistance:
                        if (IsLocked)
                        {
                            State = ScrollStateId.WaitingForScrollInput;
                        }
                        else if (IsInputEnabled)
                        {
                            // Releasing the button, or a two-finger touch used for pinch zoom,
                            // cancels the drag before any scrolling.
                            if (!Input.GetMouseButton(1) || Input.touchCount == 2)
                            {
                                State = ScrollStateId.WaitingForScrollInput;
                            }
                            else if (Vector2.Distance(Input.mousePosition, MousePositionAtBeginScroll) > 10)
                            {
                                                             
                                // Sampling here rather than at the press point means the first 10
                                // pixels of movement never pan the camera.
                                lastSampledMousePosition = Input.mousePosition;
                                State = ScrollStateId.Scrolling;
                            }
                        }
                        break;

                    case ScrollStateId.Scrolling:
                        if (IsLocked)
                        {
                            State = ScrollStateId.WaitingForScrollInput;
                        }
                        else if (!Input.GetMouseButton(1))
                        {
                            State = ScrollStateId.WaitingForScrollInput;

                            // Lets other code see, for this one frame, that a drag just finished.
                            WasScrolling = true;
                        }
                        else
                        {
                            // divide by height to get a consistent feel of scrolling regardless of screen resolution
                            NewScrollingPosition += (new Vector2(Input.mousePosition.x, Input.mousePosition.y) - lastSampledMousePosition) * (CameraZoomNow / (Screen.height / 2));
                            lastSampledMousePosition = Input.mousePosition;
                            
                        }
                        break;

                    default:
                        break;
                }
                // Keyboard and screen-edge scrolling, skipped on gamepad builds.
                if (!IsLocked && IsInputEnabled && !SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
                {
                    Vector3 MousePosition = Input.mousePosition;

                    // Edge band is 2% of the screen size; on 1920x1080 that is within about 38
                    // pixels of the left or right edge or about 22 pixels of the top or bottom.
                    var ScrollFactor = 0.020f;

                    // Mouse y counts up from the bottom of the screen, so this is the bottom band;
                    // only this band is ignored while the mouse is over UI.
                    bool bScrollUp = MousePosition.y <= Screen.height * ScrollFactor && (!Helper.IsMouseOverUI());
                    bool bScrollDown = MousePosition.y >= Screen.height * (1 - ScrollFactor);
                    bool bScrollRight = MousePosition.x >= Screen.width * (1 - ScrollFactor);
                    bool bScrollLeft = MousePosition.x <= Screen.width * ScrollFactor;

                    bool bWasScrolling = bScrollUp || bScrollDown || bScrollRight || bScrollLeft;

                    if (bWasScrolling)
                    {
                        TimePassedWithCursorOnScreenEdge += Time.deltaTime;
                    }
                    else
                    {
                        TimePassedWithCursorOnScreenEdge = 0;
                    }

                    // The 0.1-second dwell stops brief passes over an edge from scrolling.
                    bool bTimeElapsed = TimePassedWithCursorOnScreenEdge >= 0.1f;

                    bool bLookUp = false;
                    bool bLookRight = false;

                    // bLookUp gathers the Down arrow, S and the bottom band and lowers y below;
                    // bLookDown gathers the Up arrow, W and the top band and raises y. Keys act at
                    // once, edge bands only after the dwell.
                    bLookUp = Input.GetKey(KeyBindings[(int)Binding.LookDown]) || Input.GetKey(KeyBindings[(int)Binding.LookDownJoystick]) || bTimeElapsed && bScrollUp;
                    bLookRight = Input.GetKey(KeyBindings[(int)Binding.LookRight]) || Input.GetKey(KeyBindings[(int)Binding.LookRightJoystick]) || bTimeElapsed && bScrollRight;

                    bool bLookDown = Input.GetKey(KeyBindings[(int)Binding.LookUp]) || Input.GetKey(KeyBindings[(int)Binding.LookUpJoystick]) || bTimeElapsed && bScrollDown;
                    bool bLookLeft = Input.GetKey(KeyBindings[(int)Binding.LookLeft]) || Input.GetKey(KeyBindings[(int)Binding.LookLeftJoystick]) || bTimeElapsed && bScrollLeft;


                    // Speed is in units per second and is not scaled by zoom; opposite directions
                    // held together cancel out.
                    if (bLookUp)
                    {
                        NewScrollingPosition.y -= KeyboardScrollingSpeed * Time.deltaTime;
                    }

                    if (bLookRight)
                    {
                        NewScrollingPosition.x += KeyboardScrollingSpeed * Time.deltaTime;
                    }

                    if (bLookLeft)
                    {
                        NewScrollingPosition.x -= KeyboardScrollingSpeed * Time.deltaTime;
                    }

                    if (bLookDown)
                    {
                        NewScrollingPosition.y += KeyboardScrollingSpeed * Time.deltaTime;
                    }

                }

                // The scroll target takes its z from the current zoom, so scroll and zoom are
                // clamped and followed together.
                Vector3 ClampedScrollingPosition = new Vector3(NewScrollingPosition.x, NewScrollingPosition.y, CameraZoomNow);

                // WorldCameraSceneSetup may adjust the position through the ref; writing it back
                // keeps the stored target inside the allowed area, so input pushing past an edge
                // does not build up.
                SingletonMonoBehaviour<WorldCameraSceneSetup>.Instance.ClampSceneView(ref ClampedScrollingPosition);
                NewScrollingPosition = ClampedScrollingPosition;


                // Blends the follow speed back after FocusOnPosition changed it; going from 5 back
                // toward 20 at Time.deltaTime*0.5 closes roughly half the gap every 1.4 seconds.
                LerpSpeed = Mathf.Lerp(LerpSpeed, OriginalLerpSpeed, Time.deltaTime * 0.5f);
                // Exponential follow: at 60 frames per second and LerpSpeed 20, each frame covers
                // a third of the remaining distance.
                transform.localPosition = Vector3.Lerp(transform.localPosition, ClampedScrollingPosition, Time.deltaTime * LerpSpeed);
            }
        }



        // Example: with OriginalFOV 60, MaxFOVTremble 70 and TrembleFactor 0.5 the goal is 65; the
        // live values chase their goals at Time.deltaTime*TrembleAcceleration, so a change of
        // TrembleFactor fades in rather than jumps.
        float newAmplitude = Mathf.Lerp(OriginalAmplitude, MaxAmplitudeTremble, TrembleFactor);
        float newFrequency = Mathf.Lerp(OriginalFrequency, MaxFrequencyTremble, TrembleFactor);

        if (CamNoise != null)
        {
            CamNoise.AmplitudeGain = Mathf.Lerp(CamNoise.AmplitudeGain, newAmplitude, Time.deltaTime * TrembleAcceleration);
            CamNoise.FrequencyGain = Mathf.Lerp(CamNoise.FrequencyGain, newFrequency, Time.deltaTime * TrembleAcceleration);
        }

        var newFOV = Mathf.Lerp(OriginalFOV, MaxFOVTremble, TrembleFactor);
        VCamRef.m_Lens.FieldOfView = Mathf.Lerp(VCamRef.m_Lens.FieldOfView, newFOV, Time.deltaTime * TrembleAcceleration);
    }
    #endregion

    #region Default Position
    /// <summary>
    /// Jumps to the default stored by SetNewDefaults and syncs the scroll target and both zoom
    /// values to it, so Update holds the camera there instead of easing back.
    /// </summary>
    public void ResetToDefaultPosition()
    {
        transform.localPosition = StoredDefaultPosition;
        CameraZoomNext = CameraZoomNow = transform.localPosition.z;
        NewScrollingPosition = transform.localPosition;
    }

    /// <summary>
    /// Same jump and sync for any position; v.z becomes the zoom, which UpdateZoom later clamps to
    /// MinimumZoom..MaximumZoom outside video builds.
    /// </summary>
    public void ResetToPosition(Vector3 v)
    {
        transform.localPosition = v;
        CameraZoomNext = CameraZoomNow = v.z;
        NewScrollingPosition = v;
    }

    /// <summary>
    /// Jumps to the given transform's local position and also stores it as the default for
    /// ResetToDefaultPosition.
    /// </summary>
    public void SetNewDefaults(Transform newTransform)
    {
        transform.localPosition = newTransform.localPosition;
        CameraZoomNext = CameraZoomNow = transform.localPosition.z;
        NewScrollingPosition = transform.localPosition;
        StoredDefaultPosition = transform.localPosition;
    }
    #endregion

    #region Focus On skull
    /// <summary>
    /// Inspector buttons that toggle skull focus using the active turn character's grid cell as the
    /// hero position.
    /// </summary>
    [Button]
    void Debug_FocusON()
    {
        ToggleFocusOnSkullOfFate(true, (Vector2)Queries.GetRenderCoordinatesFromGridCell(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponent<MapObject>().GridPosition));
    }

    [Button]
    void Debug_FocusOFF()
    {
        ToggleFocusOnSkullOfFate(false, (Vector2)Queries.GetRenderCoordinatesFromGridCell(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponent<MapObject>().GridPosition));
    }

    /// <summary>
    /// Turning on saves the hero position and the current zoom as a 0..1 fraction; heroPos must
    /// then be given, since .Value on an empty nullable throws. Turning off restores that zoom and
    /// pans back to the saved position at LerpSpeedWhileFocusing, which Update then blends back to
    /// the normal speed.
    /// </summary>
    public void ToggleFocusOnSkullOfFate(bool value, Vector2? heroPos = null)
    {
        if (value)
        {
            IsFocusedOnSkull = true;
            LastHeroPos = heroPos.Value;
            LastZoomPercentage = GetCurrentZoomNormalized();
        }
        else
        {
            IsFocusedOnSkull = false;
            ZoomToPercent(LastZoomPercentage);
            FocusOnPosition(LastHeroPos, LerpSpeedWhileFocusing);
        }
    }

    /// <summary>
    /// Sets the target and a temporary follow speed; Update eases LerpSpeed back toward its
    /// original value afterwards.
    /// </summary>
    public void FocusOnPosition(Vector2 pos)
    {
        NewScrollingPosition = pos;
        LerpSpeed = LerpSpeedWhileFocusing;
    }

    public void FocusOnPosition(Vector2 pos, float speed)
    {
        NewScrollingPosition = pos;
        LerpSpeed = speed;
    }

    /// <summary>
    /// Tweens only the y of the scroll target to scrollTo.y over 2 seconds, leaving x alone. The
    /// tween writes y every frame, overriding vertical input while it runs, and it has no id, so
    /// the Kill in the zoom animations does not stop it.
    /// </summary>
    public void ScrollTo(Vector2 scrollTo)
    {
        float animationY = NewScrollingPosition.y;

        DOTween.To(() => animationY, x => animationY = x, scrollTo.y, 2).SetEase(Ease.InOutSine)
            .OnUpdate(() =>
            {
                NewScrollingPosition.y = animationY;
            });
    }
    #endregion

    #region Zoom Effects
    /// <summary>
    /// Places the camera ZoomInDistanceEffect units back along the camera's forward vector and
    /// tweens it to where it was, so the view pushes in. A running zoom tween is first killed by
    /// this component's instance id, which each zoom tween uses as its id.
    /// </summary>
    public void PlayZoomInAnimation()
    {
        if(IsPlayingZoomAnimation)
        {
            DG.Tweening.DOTween.Kill(GetInstanceID());
        }

        IsPlayingZoomAnimation = true;
        Vector3 destinationPosition = this.transform.localPosition;
        Vector3 originalPosition = transform.localPosition - (ZoomInDistanceEffect * SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.transform.forward);
        
        this.transform.localPosition = originalPosition;

        this.transform.DOLocalMove(destinationPosition, ZoomInLength).SetEase(ZoomInEase)
            .SetId(this.GetInstanceID())
           .OnComplete(() =>
           {
               IsPlayingZoomAnimation = false;
           });
    }

    /// <summary>
    /// Tweens the camera ZoomOutDistanceEffect units back along the forward vector and leaves it
    /// there; once the flag clears, Update resumes from the synced position and zoom.
    /// </summary>
    public void PlayZoomOutAnimation()
    {
        if (IsPlayingZoomAnimation)
        {
            DG.Tweening.DOTween.Kill(GetInstanceID());
        }

        IsPlayingZoomAnimation = true;
        Vector3 destinationPosition = transform.localPosition - (ZoomOutDistanceEffect * SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.transform.forward);

        this.transform.DOLocalMove(destinationPosition, ZoomOutLength).SetEase(ZoomOutEase)
           .SetId(this.GetInstanceID())
           .OnComplete(() =>
           {
               IsPlayingZoomAnimation = false;
           });
    }
    #endregion

    #region Zoom
    /// <summary>
    /// Maps 0..1 onto MinimumZoom..MaximumZoom, so 0.5 gives 6 with the defaults 4 and 8;
    /// Mathf.Lerp clamps values outside 0..1. Only the target changes, and the camera eases there
    /// over the next frames.
    /// </summary>
    public void ZoomToPercent(float normalizedPercent)
    {
        CameraZoomNext = Mathf.Lerp(MinimumZoom, MaximumZoom, normalizedPercent);
    }

    /// <summary>
    /// Inverse of ZoomToPercent using the current zoom rather than the target: 5 gives (5-4)/(8-4)
    /// = 0.25, and results are clamped to 0..1.
    /// </summary>
    public float GetCurrentZoomNormalized()
    {
        var percent = (CameraZoomNow - MinimumZoom) / (MaximumZoom - MinimumZoom);
        if (percent < 0)
            percent = 0;
        if (percent > 1)
            percent = 1;

        return percent;
    }
    #endregion
    
    /// <summary>
    /// Sets a fixed scroll target that Update clamps and eases toward.
    /// </summary>
    public void SetNextScrollingPosition()
    {
        NewScrollingPosition = new Vector2(43.800793f, 1.4826455f);
    }
        

    #region Private
    /// <summary>
    /// Moves the zoom target by pinch or wheel, then eases CameraZoomNow toward it. When a Creator
    /// instance exists and the mouse is over UI, neither value changes this frame.
    /// </summary>
    void UpdateZoom()
    {
        if (SingletonMonoBehaviour<Creator>.Instance && Helper.IsMouseOverUI())
            return;

        if (Input.touchCount == 2)
        {
            Touch touchOne = Input.GetTouch(0);
            Touch touchTwo = Input.GetTouch(1);

            Vector2 touchZeroLastPos = touchOne.position - touchOne.deltaPosition;
            Vector2 touchOneLastPos = touchTwo.position - touchTwo.deltaPosition;

            float magnitudeDiff = (touchZeroLastPos - touchOneLastPos).magnitude;
            float magnitudeCurr = (touchOne.position - touchTwo.position).magnitude;

            // Previous finger distance minus current: spreading from 200 to 220 pixels gives -20
            // and lowers the target by 0.2, while pinching together raises it.
            float diff = magnitudeDiff - magnitudeCurr;
            CameraZoomNext += diff * 0.01f;
        }
        else
        {

            float zoomDirection = 0;

            // Only the wheel's sign is used, so each frame with wheel movement steps the target by
            // ZoomSpeedConst however far the wheel turned.
            if (Input.GetAxis("Mouse ScrollWheel") > 0f)
            {
                zoomDirection = 1f;
            }
            else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
            {
                zoomDirection = -1f;
            }

            var targetZoom = zoomDirection * ZoomSpeedConst;
            CameraZoomNext += targetZoom ;
        }

        // Video builds skip the clamp, so zoom may leave the MinimumZoom..MaximumZoom range there.
        if (!SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            if (CameraZoomNext <= MinimumZoom)
            {
                CameraZoomNext = MinimumZoom;
            }

            if (CameraZoomNext >= MaximumZoom)
            {
                CameraZoomNext = MaximumZoom;
            }
        }

        // At 60 frames per second this covers 5% of the remaining gap each frame.
        CameraZoomNow = Mathf.Lerp(CameraZoomNow, CameraZoomNext, Time.deltaTime * 3);
    }
    #endregion
}
