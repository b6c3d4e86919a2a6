using UnityEngine;

/// <summary>
/// Used as a marker component to find the side panel.
/// </summary>
public class UISidePanel : MonoBehaviour
{
    //this is used as root
}
