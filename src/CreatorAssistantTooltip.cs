using Assets.SimpleLocalization.Scripts;
using NaughtyAttributes;
using UnityEngine;

public class CreatorAssistantTooltip : MonoBehaviour
{
    /// <summary>
    /// The local data of the object (not global)
    /// </summary>
    public TextData LocalData;

    /// <summary>
    /// The cached string for the current tooltip value with localization
    /// </summary>
    [Header("Debug")]
    public string CachedLocalizedTooltip;

    /// <summary>
    /// The cache is filled once at start and refreshed on every language change; OnDestroy
    /// unsubscribes so the static event keeps no destroyed component.
    /// </summary>
    private void Start()
    {
        // Cache string for tooltip
        UpdateTooltipCachedLocal();

        // Subscribe for notification changes to update the cache
        LocalizationManager.OnLocalizationChanged += UpdateTooltipCachedLocal;
    }

    private void OnDestroy()
    {
        LocalizationManager.OnLocalizationChanged -= UpdateTooltipCachedLocal;
    }

    private void UpdateTooltipCachedLocal()
    {
        var text = LocalizationManager.Localize(LocalData.TextKey);
        CachedLocalizedTooltip = text;
    }
}
