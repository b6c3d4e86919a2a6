/*
 * Binds gamepad primary and secondary actions in Awake from the components on this object. A
 * ShopTrigger takes priority and gets only a primary action, routed to HeroCampKeyboardMouseInput.
 * Otherwise a CreaturePresentation gets hero selection and the hero screen for the CreatureClothes
 * found in its children.
 */
using System;
using Pathfinding;
using UnityEngine;

public class GamepadInteractable : MonoBehaviour
{
    public Action TriggerPrimary;
    public Action TriggerSecondary;

    private void Awake()
    {
        ShopTrigger shopTrigger = this.GetComponent<ShopTrigger>();
        if (shopTrigger)
        {
            TriggerPrimary = () =>
            {
                SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.HandleShopTriggers(shopTrigger);
            };
        }
        else
        {
            CreaturePresentation creaturePresentation = this.GetComponent<CreaturePresentation>();
            if (creaturePresentation)
            {
                // This is looked up once in Awake and captured by both lambdas. If the object has
                // neither component, both actions stay null.
                CreatureClothes creatureClothes = this.GetComponentInChildren<CreatureClothes>();

                TriggerPrimary = () =>
                {
                    SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.HandleHeroSelection(creatureClothes);
                };

                TriggerSecondary = () =>
                {
                    SingletonMonoBehaviour<UIHeroScreen>.Instance.Show(creatureClothes, true);
                };
            }
        }
    }
}
