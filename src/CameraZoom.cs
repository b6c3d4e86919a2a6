/*
 * Standalone wheel and pinch zoom that writes the eased zoom straight into the transform's local z
 * every frame and leaves x and y alone. The target starts at the z read in Awake, is always
 * clamped to MinimumZoom..MaximumZoom, and the current value eases toward it.
 */
using UnityEngine;
using EPOOutline;
using UnityEngine.UI;
using DG.Tweening;
using NaughtyAttributes;

public class CameraZoom : SingletonMonoBehaviour<CameraZoom>
{
    #region State
    private float CameraZoomNext;
    private float CameraZoomNow;
    #endregion
   
    #region Setting
    public float MaximumZoom = 8f;

    public float MinimumZoom = 4f;

    public float ZoomSpeedConst = 1;
    #endregion

    #region Methods
    protected override void Awake()
    {
        base.Awake();
        CameraZoomNext = CameraZoomNow = this.transform.localPosition.z;
        
    }

    private void Update()
    {
        if (Input.touchCount == 2)
        {
            Touch touchOne = Input.GetTouch(0);
            Touch touchTwo = Input.GetTouch(1);

            Vector2 touchZeroLastPos = touchOne.position - touchOne.deltaPosition;
            Vector2 touchOneLastPos = touchTwo.position - touchTwo.deltaPosition;

            float magnitudeDiff = (touchZeroLastPos - touchOneLastPos).magnitude;
            float magnitudeCurr = (touchOne.position - touchTwo.position).magnitude;

            float diff = magnitudeDiff - magnitudeCurr;
            // Spreading the fingers lowers the target: a 20-pixel increase in finger distance
            // subtracts 0.2.
            CameraZoomNext += diff*0.01f;
        }
        else
        {
            float zoomDirection = 0;
            if (Input.GetAxis("Mouse ScrollWheel") > 0f)
            {
                zoomDirection = 1f;
            }
            else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
            {
                zoomDirection = -1f;
            }
           
            // Only the wheel's sign counts, so each frame with wheel movement steps the target by
            // ZoomSpeedConst.
            var targetZoom = zoomDirection * ZoomSpeedConst;
            CameraZoomNext += targetZoom;
        }

        if (CameraZoomNext <= MinimumZoom)
        {
            CameraZoomNext = MinimumZoom;
        }

        if (CameraZoomNext >= MaximumZoom)
        {
            CameraZoomNext = MaximumZoom;
        }

        // At 60 frames per second this covers 10% of the remaining gap each frame.
        CameraZoomNow = Mathf.Lerp(CameraZoomNow, CameraZoomNext, Time.deltaTime * 6);
        Vector3 destinationVector = new Vector3(transform.localPosition.x, transform.localPosition.y, CameraZoomNow);

        this.transform.localPosition = destinationVector;
    }
    #endregion

    #region Private
    #endregion
}
