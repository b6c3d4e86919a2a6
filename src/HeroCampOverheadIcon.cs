/*
 * Each frame, shows a hero's well-rested health adjustment and death penalty on two icon roots,
 * and hides both when HeroData is null.
 */
using TMPro;
using UnityEngine;

public class HeroCampOverheadIcon : MonoBehaviour
{
    public PlayerProfile.UnlockedCharacterData HeroData;

    public TMP_Text Factor;

    public GameObject Root_WellRested;
    public GameObject Root_DeathPenalty;

    private void Start()
    {
        UpdateIcons();
    }

    private void Update()
    {
        UpdateIcons();
    }

    private void UpdateIcons()
    {
        if (HeroData == null)
        {
            Root_WellRested.SetActive(false);
            Root_DeathPenalty.SetActive(false);
            return;
        }

        bool wellRested = HeroData.WellRestedFactor != 0;

        if (wellRested)
        {
            // Positive adjustments get a "+" prefix; negative ones already print with a minus
            // sign.
            string text = HeroData.GetHealthAdjustmentFromWellRestedFactor() > 0 ? "+" + HeroData.GetHealthAdjustmentFromWellRestedFactor().ToString() : HeroData.GetHealthAdjustmentFromWellRestedFactor().ToString();
            Factor.text = text;
        }

        Root_WellRested.SetActive(wellRested);
        Root_DeathPenalty.SetActive(HeroData.HasDeathPenalty);
    }
}
