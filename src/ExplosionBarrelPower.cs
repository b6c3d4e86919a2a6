/*
 * Makes its owner explode once its health reaches zero. It damages every creature in the 3x3 block
 * centred on the owner, using this power as the damage source.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class ExplosionBarrelPower : BasePower
{
    /// <summary>
    /// A field, so it keeps its contents between explosions of this instance. Within one explosion,
    /// a creature that covers several of the nine cells is damaged only once.
    /// </summary>
    List<Creature> AlreadyDamagedList = new List<Creature>();

    public override void Initialize()
    {
        // The explosion is deferred through WaitingEvents instead of running inside the health
        // callback.
        OwnerRef.GetComponent<Health>().OnHealthReachedZero += OnHealthReachedZero;
    }
    public override string GetTooltipDescription(string baseText)
    {
        // The tooltip reads the Damage component of the owner's first power slot, so Powers must
        // hold at least one slot.
        var slot = OwnerRef.GetComponent<Creature>().Powers[0];
        Damage dmg = slot.PowerPrefabInstance.gameObject.GetComponent<Damage>();
        return string.Format(baseText, dmg.GetTooltipFormat());
    }
    void OnHealthReachedZero(HealthChangedEventArgs args)
    {
        CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData()
        {
            ActionRef = OnWaitingEventExecuted
        });
    }

    /// <summary>
    /// Runs when the turn system processes the queued event. It plays shake, sound and explosion
    /// effects, then places the explosion at the owner's local position before dealing damage.
    /// </summary>
    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        //Visual FX    
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.MiniatureAttackSfx);
        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("Shake1", Vector2.zero);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
        var go = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("BarrelExplosion", Vector3.zero);
        go.GetComponent<IVisualEffect>().transform.localPosition = OwnerRef.transform.localPosition;

        // x and y each run from −1 to 1, covering the owner's cell and its eight neighbours.
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                var square = OwnerRef.GridPosition + new Vector2Int(x, y);
                var hasCreature = Queries.HasCreatureInTargetPosition(square);
                if (hasCreature != null && AlreadyDamagedList.Contains(hasCreature) == false)
                {
                    hasCreature.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef);
                    AlreadyDamagedList.Add(hasCreature);
                }
            }
        }
    }
}
