/*
 * Trap tile that, when a creature's move activates it, runs a SaveVsTraps skill check for that
 * creature. A pass only plays a block effect at the creature. A failure plays a hit effect and a
 * damage sound, then applies one damage roll from this object's Damage component.
 */
using UnityEngine;

public class SpearTrap : BlackTile
{
    public AudioClip[] DamageSfx;

    protected override void OnActivatedOnMove(MoveStepArgs args)
    {
        base.OnActivatedOnMove(args);

        if (HeroAttributes.HelpeCheckSkill(args.CreatureRef, HeroSkillId.SaveVsTraps))
        {
            SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("SpearBlockEffect", args.CreatureRef.transform.position);
        }
        else
        {
            var pos = args.CreatureRef.transform.position;
            var clothes = args.CreatureRef.GetComponentInChildren<CreatureClothes>();

            // The hit effect starts at the creature's position and moves to the clothes' overhead
            // icon anchor when the creature has one.
            if (clothes != null && clothes.CustomOverheadIconsPosition != null)
            {
                pos = clothes.CustomOverheadIconsPosition.transform.position;
            }
           
            var effect = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.GetEffect("SpearTrapTest", pos);

            effect.GetComponent<RollAttributeEffect>().IsSuccess = true;
            effect.GetComponent<IVisualEffect>().Play();

            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(DamageSfx);

            var damage = GetComponent<Damage>().GetNextDamageAndRoll();
            // This trap's MapObject is passed as the damage source, along with the Damage Id, the
            // tile's Team and an empty modifier list.
            args.CreatureRef.GetComponent<Health>().ReceiveDamageSource(null, damage, GetComponent<MapObject>(), GetComponent<Damage>().Id, Team, new System.Collections.Generic.List<DamageSourceModifierId>());
        }
    }
}
