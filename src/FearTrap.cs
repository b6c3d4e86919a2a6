/*
 * On a step, runs the base trigger and then HeroAttributes.HelpePlay with Courage for the mover.
 */
using DG.Tweening;
using UnityEngine;

public class FearTrap : BlackTile
{
    protected override void OnActivatedOnMove(MoveStepArgs args)
    {
        base.OnActivatedOnMove(args);
        HeroAttributes.HelpePlay("FearAttributeTest", args.CreatureRef, HeroSkillId.Courage, false);
    }
}
