/*
 * Fades and scales a tooltip panel toward targets that Show and Hide set, and fills its body and
 * title from localization keys.
 */
using UnityEngine;
using Assets.SimpleLocalization.Scripts;

public class UIAttributeTooltip : MonoBehaviour
{
    public CanvasGroup MyCanvasGroup;
    public LocalizeTextTMP MyText;
    public LocalizeTextTMP TitleText;

    [Header("Debug")]
    public float TargetAlpha;
    public Vector3 TargetScale;

    void Start()
    {
        MyCanvasGroup.transform.localScale = Vector3.one;
        TargetScale = Vector3.one;
    }

    void Update()
    {
        // Smoothing depends on frame rate: each frame covers deltaTime×16 of the remaining alpha
        // gap, about a quarter at 60 fps. Scale uses ×3, so alpha settles well before scale does.
        MyCanvasGroup.alpha = Mathf.Lerp(MyCanvasGroup.alpha, TargetAlpha, Time.deltaTime * 16);
        MyCanvasGroup.transform.localScale = Vector3.Lerp(MyCanvasGroup.transform.localScale, TargetScale, Time.deltaTime * 3);
    }

    void OnDisable()
    {
        // Resetting the targets here means a re-enabled tooltip fades toward zero from whatever
        // alpha it last had.
        Hide();
    }

    public void SetText(string textKey, string titleKey)
    { 
        TextData textData = new TextData(textKey, FontType.Primary);
        MyText.UpdateTextAndApply(textData);

        TextData titleData = new TextData(titleKey, FontType.Primary);
        TitleText.UpdateTextAndApply(titleData);
    }

    public void Show()
    {
        TargetAlpha = 1;
        // A shown tooltip grows slightly past normal size to 1.1, and Hide returns it to 1.
        TargetScale = Vector3.one * 1.1f;
    }

    public void Hide()
    {
        TargetAlpha = 0;
        TargetScale = Vector3.one;
    }
}
