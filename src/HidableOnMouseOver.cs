/*
 * Sets every listed sprite renderer to full opacity or to a quarter opacity, changing only alpha
 * and keeping each renderer's colour.
 */
using UnityEngine;

public class HidableOnMouseOver : MonoBehaviour
{
    public SpriteRenderer[] RenderersToManage;


    public void Show()
    {
        foreach (var r in RenderersToManage)
        {
            Color color = r.color;
            color.a = 1f;
            r.color = color;
        }
    }
    
    public void Hide()
    {
        foreach (var r in RenderersToManage)
        {
            Color color = r.color;
            color.a = 0.25f;
            r.color = color;
        }
    }
}
