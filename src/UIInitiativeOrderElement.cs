/*
 * Fills one turn-order slot from a creature. The localized hero class title and its font are set
 * only when the creature changes, while the turn number is copied on every call from the
 * creature's own turn order indicator.
 */
using TMPro;
using UnityEngine;

public class UIInitiativeOrderElement : MonoBehaviour
{
    public TMP_Text Title;
    public TMP_Text TurnOrderNumber;

    [Header("Debug")]
    public Creature MyCreature;

    public void SetCreature(Creature creature)
    {
        if (MyCreature != creature)
        {
            var clothes = creature.GetComponentInChildren<CreatureClothes>();
            var txt = clothes.HeroClass;

            this.Title.text = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(txt);
            this.Title.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        }

        MyCreature = creature;

        var p = creature.GetComponent<CreaturePresentation>();
        // Assumes the indicator's second child carries a TMP_Text that holds the order number.
        var order = p.TurnOrderIndicatorRef.transform.GetChild(1).gameObject;

        this.TurnOrderNumber.text = order.GetComponent<TMP_Text>().text;
    }

}
