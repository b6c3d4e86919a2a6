/*
 * Swaps an Image's sprite on press, release, hover and exit events. The sprite stays as it is
 * whenever the matching sprite is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonStates : MonoBehaviour
{
    public Image ImageRef;
    public Sprite OnDown;
    public Sprite Default;
    public Sprite OnHighlighted;

    public void OnButtonDown()
    {
        if(OnDown != null)
        {
            ImageRef.sprite = OnDown;
        }
    }

    public void OnButtonUp()
    {
        if (Default != null)
        {
            ImageRef.sprite = Default;
        }
    }

    public void OnEnter()
    {
        if (OnHighlighted != null)
        {
            ImageRef.sprite = OnHighlighted;
        }
    }

    public void OnExit()
    {
        // Without a highlight sprite, entering never changed the image, so exiting leaves a
        // pressed sprite in place.
        if (Default != null && OnHighlighted != null)
        {
            ImageRef.sprite = Default;
        }
    }
}
