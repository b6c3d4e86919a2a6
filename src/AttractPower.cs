/*
 * This power makes the owner draw enemy weapon attacks onto itself. It listens for the AI
 * announcing a power use. When an enemy's weapon card is about to be used by a caster adjacent to
 * the owner, it rewrites the target cell to the owner's grid position. The subscription and the
 * health hook are both dropped when the owner's health reaches zero.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class AttractPower : BasePower
{
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
    }

    public override void Initialize()
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.AIAboutToUsePower, AIAboutToUsePower, this);
        OwnerRef.GetComponent<Health>().OnHealthReachedZero += OnHealthReachedZero;
    }

    /// <summary>
    /// The handler removes itself and the AI subscription, so a dead owner no longer redirects
    /// attacks and runs this cleanup only once.
    /// </summary>
    private void OnHealthReachedZero(HealthChangedEventArgs heath)
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.AIAboutToUsePower, AIAboutToUsePower, this);
        OwnerRef.GetComponent<Health>().OnHealthReachedZero -= OnHealthReachedZero;
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        yield return null;
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Only weapon cards from a caster on a different team count. The target is changed in the
    /// shared power arguments before the AI uses them.
    /// </summary>
    void AIAboutToUsePower(EventArguments args)
    {
        AiWillUsePowerArgs powerArgs = (AiWillUsePowerArgs)args;
        if (powerArgs.PowerInstanceRef.IsWeaponCard() && powerArgs.Caster.GetComponent<Creature>().Team != OwnerRef.GetComponent<Creature>().Team)
        {
            if (Queries.IsTargetAdjacentTo(powerArgs.Caster, OwnerRef))
            {
                powerArgs.PowerArgs.TargetPosition = OwnerRef.GridPosition;
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
            }
        }
    }
}
