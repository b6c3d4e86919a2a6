/*
 * Clamps a proposed camera position so the view stops at two marker objects, TopLeftBounds and
 * BottomRightBounds. ClampSceneView briefly moves the real camera to the proposed position and
 * projects each marker to screen space. When a marker lies inside the screen, it shifts the
 * proposed position by the world distance between the marker and the matching screen edge, then
 * puts the camera back. The four Bounds flags are cleared on each call and record which
 * corrections were made.
 */
using UnityEngine;

public class WorldCameraSceneSetup : SingletonMonoBehaviour<WorldCameraSceneSetup>
{
    public GameObject TopLeftBounds;

    public GameObject BottomRightBounds;

    public bool BoundsLeftReached { get; private set; }

    public bool BoundsRightReached { get; private set; }

    public bool BoundsTopReached { get; private set; }

    public bool BoundsBottomReached { get; private set; }

    public void ClampSceneView(ref Vector3 finalPosition)
    {
        BoundsLeftReached = false;
        BoundsRightReached = false;
        BoundsTopReached = false;
        BoundsBottomReached = false;
        WorldCameraSceneSetup instance = this;
        Vector3 originalPosition = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.transform.position;
        // Projection reads the camera's transform, so it has to sit at the candidate position; the
        // original position is restored at the end.
        SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.transform.position = finalPosition;
        if (instance.TopLeftBounds != null)
        {
            Vector3 topLeftScreen = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.WorldToScreenPoint(instance.TopLeftBounds.transform.position);
            // x at or above 0 means the marker is on or right of the screen's left edge. Setting x
            // to 0 while keeping y and depth finds the world point on that edge at the marker's
            // depth. Example: marker at x -10 and edge at -12 moves finalPosition.x by +2.
            if (topLeftScreen.x >= 0f)
            {
                topLeftScreen.x = 0f;
                Vector3 leftEdge = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenToWorldPoint(topLeftScreen);
                finalPosition.x += instance.TopLeftBounds.transform.position.x - leftEdge.x;
                BoundsLeftReached = true;
            }

            // y at or below Screen.height means the marker is at or below the top edge; the
            // position moves down by the gap.
            if (topLeftScreen.y <= (float)Screen.height)
            {
                topLeftScreen.y = Screen.height;
                Vector3 topEdge = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenToWorldPoint(topLeftScreen);
                finalPosition.y -= topEdge.y - instance.TopLeftBounds.transform.position.y;
                BoundsBottomReached = true;
            }
        }

        if (instance.BottomRightBounds != null)
        {
            Vector3 bottomRightScreen = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.WorldToScreenPoint(instance.BottomRightBounds.transform.position);
            // The same test mirrored for the right edge, moving the position left by the gap.
            if (bottomRightScreen.x <= (float)Screen.width)
            {
                bottomRightScreen.x = Screen.width;
                Vector3 rightEdge = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenToWorldPoint(bottomRightScreen);
                finalPosition.x -= rightEdge.x - instance.BottomRightBounds.transform.position.x;
                BoundsRightReached = true;
            }

            // The same test mirrored for the bottom edge, moving the position up by the gap.
            if (bottomRightScreen.y >= 0f)
            {
                bottomRightScreen.y = 0f;
                Vector3 bottomEdge = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenToWorldPoint(bottomRightScreen);
                finalPosition.y += instance.BottomRightBounds.transform.position.y - bottomEdge.y;
                BoundsTopReached = true;
            }
        }

        if (BoundsLeftReached && BoundsRightReached)
        {
            // When both side corrections apply, the position moves one unit along the camera's
            // forward axis, and that z becomes CameraManagement's MinimumZoom.
            finalPosition += SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.transform.forward;
            SingletonMonoBehaviour<CameraManagement>.Instance.MinimumZoom = finalPosition.z;
        }

        SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.transform.position = originalPosition;
    }
}
