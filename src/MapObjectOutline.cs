/*
 * Turns every outline glow object on or off together; a null array or a null entry throws.
 */
using NaughtyAttributes;
using UnityEngine;
public class MapObjectOutline : MonoBehaviour
{
    public GameObject[] OutlineGlows;

    public void Show()
    {
        for (int i = 0; i < OutlineGlows.Length; i++)
        {
            OutlineGlows[i].SetActive(true);
        }
    }

    public void Hide()
    {
        for (int i = 0; i < OutlineGlows.Length; i++)
        {
            OutlineGlows[i].SetActive(false);
        }
    }
}
