/*
 * Binds one slider to one of three quest modifier values in the active player profile, chosen by
 * MyModifier. On first enable it picks the gamepad or PC slider and hides the other. Every enable
 * loads the stored value into the slider and its handle label without firing change events.
 * OnSliderValueChanged writes the value back and updates the label. With MyModifier None, nothing
 * is read or written and the slider shows 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIQuestModifier : MonoBehaviour
{
    public Modifier MyModifier;
    public GameObject Slider_PC;
    public GameObject Slider_Gamepad;

    [Header("Debug")]
    public Slider ActiveSlider;

    /// <summary>
    /// The label is the first child of the slider's handle, so it moves with the handle.
    /// </summary>
    public TMP_Text ValueIndicator => ActiveSlider.handleRect.GetChild(0).GetComponent<TMP_Text>();

    public enum Modifier
    {
        None = 0,
        EnemyStartingHealth = 1,
        HeroStartingHealth = 2,
        HeroBonusAttack = 3
    }

    void OnEnable()
    {
        // Both slider objects are switched on before searching, since GetComponentInChildren skips
        // inactive objects by default; the choice is kept after the first enable.
        if (ActiveSlider == null) 
        {
            Slider_Gamepad.SetActive(true);
            Slider_PC.SetActive(true);
            if (GameBoot.Instance.IsGamepadVersion())
            {
                ActiveSlider = Slider_Gamepad.GetComponentInChildren<Slider>();
                Slider_PC.SetActive(false);

            }
            else
            {
                ActiveSlider = Slider_PC.GetComponentInChildren<Slider>();
                Slider_Gamepad.SetActive(false);

            }
        }

        int modifierValue = 0;
        switch (MyModifier)
        {
            case Modifier.EnemyStartingHealth:
                modifierValue = PlayerProfile.Instance.ActiveProfile.QuestModifiers.EnemyStartingHealthModifier;
                break;
            case Modifier.HeroStartingHealth:
                modifierValue = PlayerProfile.Instance.ActiveProfile.QuestModifiers.HeroStartingHealthModifier;
                break;
            case Modifier.HeroBonusAttack:
                modifierValue = PlayerProfile.Instance.ActiveProfile.QuestModifiers.HeroBonusAttackModifier;
                break;
        }

        ValueIndicator.text = modifierValue.ToString();
        ActiveSlider.SetValueWithoutNotify(modifierValue);
    }

    public void OnSliderValueChanged(float v)
    {
        // Fractional slider values are truncated toward zero, for example 2.9 becomes 2.
        int modifierValue = (int)v;
        switch (MyModifier)
        {
            case Modifier.EnemyStartingHealth:
                PlayerProfile.Instance.ActiveProfile.QuestModifiers.EnemyStartingHealthModifier = modifierValue;
                break;
            case Modifier.HeroStartingHealth:
                PlayerProfile.Instance.ActiveProfile.QuestModifiers.HeroStartingHealthModifier = modifierValue;
                break;
            case Modifier.HeroBonusAttack:
                PlayerProfile.Instance.ActiveProfile.QuestModifiers.HeroBonusAttackModifier = modifierValue;
                break;
        }

        ValueIndicator.text = modifierValue.ToString();
    }
}
