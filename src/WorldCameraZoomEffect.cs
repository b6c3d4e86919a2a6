/*
 * Drives a camera zoom distance through three resting states and three moving ones. Setting State
 * does the work of entering a state. Update advances only the moving states: it eases
 * CurrentZoomDistance from its value when the move began toward the target over the configured
 * length, then switches to the matching resting state once the target is reached. Start enters
 * InitialState. ZoomIn and ZoomOut, also on the inspector context menu, start the two near moves;
 * the far move is entered only by setting State. Each computed distance is passed through
 * ApplyZoomDistance.
 */
using UnityEngine;

public class WorldCameraZoomEffect : SingletonMonoBehaviour<WorldCameraZoomEffect>
{
    public enum StateId
    {
        ZoomedIn,
        ZoomingIn,
        ZoomedOut,
        ZoomingOut,
        ZoomedOutFar,
        ZoomingOutFar
    }

    private StateId _state;

    public StateId InitialState;

    public InterpolationTypeId ZoomInInterpolationStyle = InterpolationTypeId.SineEaseInOut;

    public InterpolationTypeId ZoomOutInterpolationStyle = InterpolationTypeId.SineEaseOut;

    public InterpolationTypeId ZoomOutFarInterpolationStyle = InterpolationTypeId.SineEaseOut;

    public float ZoomInLength;

    public float ZoomOutLength;

    public float ZoomOutFarLength;

    public float ZoomInDistance;

    public float ZoomOutDistance;

    public float ZoomOutFarDistance;

    private float TimeZoomStarted;

    /// <summary>
    /// Captured when a moving state is set; setting a moving state again mid-move restarts the ease
    /// from the current distance.
    /// </summary>
    private float ZoomAmountAtTimeStarted;

    public StateId State
    {
        get
        {
            return _state;
        }
        // Setting a settled state snaps straight to its distance; setting a moving state records
        // the start value and time for Update to ease from. The far-out states are handled
        // the same way.
        set
        {
            _state = value;
            switch (_state)
            {
                case StateId.ZoomedIn:
                    CurrentZoomDistance = ZoomInDistance;
                    ApplyZoomDistance();
                    break;
                case StateId.ZoomedOut:
                    CurrentZoomDistance = ZoomOutDistance;
                    ApplyZoomDistance();
                    break;
                case StateId.ZoomedOutFar:
                    CurrentZoomDistance = ZoomOutFarDistance;
                    ApplyZoomDistance();
                    break;
                case StateId.ZoomingIn:
                case StateId.ZoomingOut:
                case StateId.ZoomingOutFar:
                    ZoomAmountAtTimeStarted = CurrentZoomDistance;
                    TimeZoomStarted = Time.time;
                    ApplyZoomDistance();
                    break;
            }
        }
    }

    public float CurrentZoomDistance { get; private set; }

    protected override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        // Runs in Start rather than Awake, so the entry uses the distances set in the inspector.
        State = InitialState;
    }

    [ContextMenu("Zoom In")]
    public void ZoomIn()
    {
        State = StateId.ZoomingIn;
    }

    [ContextMenu("Zoom Out")]
    public void ZoomOut()
    {
        State = StateId.ZoomingOut;
    }

    private void Update()
    {
        switch (State)
        {
            case StateId.ZoomingOut:
                // The move ends at or below the target, so a zoom out is expected to lower the
                // distance; the far move uses the same test.
                CurrentZoomDistance = Interpolations.GetValue(ZoomAmountAtTimeStarted, ZoomOutDistance, ZoomOutInterpolationStyle, TimeZoomStarted, ZoomOutLength, Time.time);
                if (CurrentZoomDistance <= ZoomOutDistance)
                {
                    // Entering ZoomedOut sets the distance to exactly ZoomOutDistance, discarding
                    // any overshoot from the last step.
                    State = StateId.ZoomedOut;
                }
                else
                {
                    ApplyZoomDistance();
                }

                break;
            case StateId.ZoomingOutFar:
                CurrentZoomDistance = Interpolations.GetValue(ZoomAmountAtTimeStarted, ZoomOutFarDistance, ZoomOutFarInterpolationStyle, TimeZoomStarted, ZoomOutFarLength, Time.time);
                if (CurrentZoomDistance <= ZoomOutFarDistance)
                {
                    State = StateId.ZoomedOutFar;
                }
                else
                {
                    ApplyZoomDistance();
                }

                break;
            case StateId.ZoomingIn:
                CurrentZoomDistance = Interpolations.GetValue(ZoomAmountAtTimeStarted, ZoomInDistance, ZoomInInterpolationStyle, TimeZoomStarted, ZoomInLength, Time.time);
                // Zooming in is expected to raise the distance, so the finishing test is reversed.
                if (CurrentZoomDistance >= ZoomInDistance)
                {
                    State = StateId.ZoomedIn;
                }
                else
                {
                    ApplyZoomDistance();
                }

                break;
        }
    }

    private void ApplyZoomDistance()
    {
    }
}
