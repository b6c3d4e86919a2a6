/*
 * Caches the localized tooltip for its text key and refreshes it whenever the language changes;
 * OnDestroy removes the subscription made in Start. GetFinalText lets a BasePower on the same
 * object reformat the cached text for the hovered creature. Without one, it returns the cached
 * text unchanged.
 */
using UnityEngine;

public class OnHoverTooltip : MonoBehaviour
{
    public TextData LocalDataTooltip;
    public Sprite Icon;

    [Header("Debug")]
    public string CachedLocalizedTooltip;

    void Start()
    {
        UpdateTooltipCachedLocal();
        Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged += UpdateTooltipCachedLocal;
    }

    void OnDestroy()
    {
        Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged -= UpdateTooltipCachedLocal;
    }

    void UpdateTooltipCachedLocal()
    {
        var text = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(LocalDataTooltip.TextKey);
        CachedLocalizedTooltip = text;
    }

    public string GetFinalText(Creature hoverCreature)
    {
        BasePower basePower = GetComponent<BasePower>();
        if (basePower)
            return basePower.GetHoverTooltipDescription(CachedLocalizedTooltip, hoverCreature);

        return CachedLocalizedTooltip;
    }
}
