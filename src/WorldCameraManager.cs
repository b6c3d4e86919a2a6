/*
 * Holds the scene camera references, applies the antialiasing setting at startup, and layers
 * ShakeSystem's transform onto the camera in LateUpdate, after other movement. The applied offset
 * is tracked so that the next frame's offset can replace it. GetExtentInWorldUnitsAtZ reports how
 * much of the world the camera covers at a given object's depth.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class WorldCameraManager : SingletonMonoBehaviour<WorldCameraManager>
{
    public CinemachineVirtualCamera VirtualCameraRef;

    public Camera CameraRef;

    public LayerMask CullingMaskCreator;

    public LayerMask CullingMaskGame;

    /// <summary>
    /// The shake offset added last frame, taken off again before the new one is added.
    /// </summary>
    private Vector3 AppliedShakePosition;
    private Vector3 AppliedShakeRotation;

    protected override void Awake()
    {
        base.Awake();
        CameraRef.GetUniversalAdditionalCameraData().antialiasing = SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.Antialiasing;
    }

    private void LateUpdate()
    {
        if (ShakeSystem.Instance != null)
        {
            // Replaces last frame's shake offset with this frame's, on top of the camera's position
            // after other updates have moved it.
            base.transform.position += ShakeSystem.Instance.transform.position - AppliedShakePosition;
            base.transform.rotation = Quaternion.Euler(base.transform.rotation.eulerAngles + ShakeSystem.Instance.transform.rotation.eulerAngles - AppliedShakeRotation);
            AppliedShakePosition = ShakeSystem.Instance.transform.position;
            AppliedShakeRotation = ShakeSystem.Instance.transform.rotation.eulerAngles;
        }
    }

    public (float width, float height) GetExtentInWorldUnitsAtZ(Transform obj)
    {
        // Depth is measured along the camera's forward axis, not as straight-line distance, which
        // is what ViewportToWorldPoint's z expects.
        float atZ = Vector3.Dot(CameraRef.transform.forward, obj.position - CameraRef.transform.position);
        Vector3 bottomLeft = CameraRef.ViewportToWorldPoint(new Vector3(0f, 0f, atZ));
        Vector3 topRight = CameraRef.ViewportToWorldPoint(new Vector3(1f, 1f, atZ));
        // The values returned are half sizes. Example: viewport corners at world x -8 and 8 give a
        // width of 8.
        float halfWidth = (topRight.x - bottomLeft.x) * 0.5f;
        float halfHeight = (topRight.y - bottomLeft.y) * 0.5f;
        return (width: halfWidth, height: halfHeight);
    }

    private Transform GetActiveCameraTransform()
    {
        Transform transform = CameraRef.transform;
        if (VirtualCameraRef)
        {
            transform = VirtualCameraRef.transform;
        }

        return transform;
    }
}
