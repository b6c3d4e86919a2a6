/*
 * On Start, if GameBoot reports a gamepad version, destroys this object's GraphicRaycaster when
 * one is attached, so this UI stops receiving pointer raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoveGraphicsRaycasterForGamepad : MonoBehaviour
{
    private void Start()
    {
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            GraphicRaycaster graphicRay = GetComponent<GraphicRaycaster>();
            if (graphicRay != null)
            {
                Destroy(graphicRay);
            }
        }
    }
}
