/*
 * Trap tile that, after the base BlackTile handling, traps the stepping creature in SkullOfFate.
 */
using DG.Tweening;
using UnityEngine;

public class SkullFateTrap : BlackTile
{
    protected override void OnActivatedOnMove(MoveStepArgs args)
    {
        base.OnActivatedOnMove(args);

        SingletonMonoBehaviour<SkullOfFate>.Instance.Activate(args.CreatureRef);
     }
}
