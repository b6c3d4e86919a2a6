/*
 * After the base hit handling, each weapon hit adds a burning visual effect. The effect is
 * parented to the defender and placed at the local position of its health bar root, so it moves
 * with that creature.
 */
using UnityEngine;

public class BurningHandsPower : WeaponPower
{
    protected override void OnHit(Creature defender)
    {
        base.OnHit(defender);

        // Play burning effect at the enemy's health bar position
        Component burningEffect = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("BurningHands", Vector3.zero).GetComponent<IVisualEffect>() as Component;
        burningEffect.transform.SetParent(defender.transform);
        burningEffect.transform.localPosition = defender.GetComponent<CreaturePresentation>().HealthBarRoot.transform.localPosition;
    }
}
