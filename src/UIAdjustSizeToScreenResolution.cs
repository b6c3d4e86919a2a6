/*
 * Keeps a RectTransform's width between MinWidth and MaxWidth by clamping it again every frame.
 * Clamp and a size report are also available from the component's context menu.
 */
using UnityEngine;

public class UIAdjustSizeToScreenResolution : MonoBehaviour
{
    public float MinWidth;
    public float MaxWidth;

    // Start is called before the first frame update
    void Start()
    {

    }

    [ContextMenu("Clamp")]
    public void Clamp()
    {
        var rectTrans = GetComponent<RectTransform>();
        var rect = rectTrans.rect;

        // Max is applied first and Min second, so if MinWidth exceeds MaxWidth the result is
        // MinWidth. With Max 800 and Min 400, a width of 1000 becomes 800.
        if(rect.width > MaxWidth)
        {
            rect.width = MaxWidth;
        }
        if (rect.width < MinWidth)
        {
            rect.width = MinWidth;
        }

        // The clamped width is written back along the horizontal axis relative to the current
        // anchors.
        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
    }

    [ContextMenu("Report Size")]
    public void ReportSize()
    {
        Debug.Log(GetComponent<RectTransform>().rect);
    }

    // Update is called once per frame
    void Update()
    {
        Clamp();
    }
}
