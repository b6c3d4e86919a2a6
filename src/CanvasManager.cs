/*
 * Keeps one static list of the canvases of all enabled CanvasManager instances and switches them
 * all at once between screen-space overlay and screen-space camera rendering.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class CanvasManager : MonoBehaviour
{
    public  Canvas CanvasGameRef;

    /// <summary>
    /// Shared by all instances; OnEnable adds one entry and OnDisable removes one, so two managers
    /// holding the same canvas list it twice.
    /// </summary>
    private static List<Canvas> ManagedCanvas = new List<Canvas>();

    private void OnEnable()
    {
        ManagedCanvas.Add(CanvasGameRef);
    }

    private void OnDisable()
    {
        ManagedCanvas.Remove(CanvasGameRef);
    }

    /// <summary>
    /// Points every listed canvas at WorldCameraManager's camera, then forces a canvas update so
    /// the change applies at once.
    /// </summary>
    [Button]
    static public void SetToCameraSpace()
    {
        for (int i = 0; i < ManagedCanvas.Count; i++)
        {
            ManagedCanvas[i].renderMode = RenderMode.ScreenSpaceCamera;
            ManagedCanvas[i].worldCamera = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef;
            var sortingOrderTemp = ManagedCanvas[i].sortingOrder;
            ManagedCanvas[i].sortingOrder = sortingOrderTemp;
        }

        Canvas.ForceUpdateCanvases();
    }

    [Button]
    static public void SetToOverlaySpace()
    {
        for (int i = 0; i < ManagedCanvas.Count; i++)
        {
            ManagedCanvas[i].renderMode = RenderMode.ScreenSpaceOverlay;
            ManagedCanvas[i].worldCamera = null;
            var sortingOrderTemp = ManagedCanvas[i].sortingOrder;
            ManagedCanvas[i].sortingOrder = sortingOrderTemp;
        }

        Canvas.ForceUpdateCanvases();
    }
}
