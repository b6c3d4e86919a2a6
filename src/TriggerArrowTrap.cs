/*
 * Arrow trap that, when triggered, stores the triggering object's Health and fires a projectile
 * from its own grid cell to that object's cell. When the projectile arrives, it applies one damage
 * roll as the Monsters team and plays a shake effect.
 */
using UnityEngine;

public class TriggerArrowTrap : MonoBehaviour
{
    public GameObject ProjectilePrefab;

    public Health TargetRef { get; private set; }

    public void OnTrigger(MapObject whoTriggerIt)
    {
        TargetRef = whoTriggerIt.GetComponent<Health>();

        // The trap stays in ActiveEvents from firing until OnReachedTarget removes it.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        var mapObject = GetComponent<MapObject>();

        Instantiate(ProjectilePrefab).GetComponent<Projectile>().ShootFromTo(mapObject.GridPosition, whoTriggerIt.GridPosition, OnReachedTarget);
    }

    private void OnReachedTarget(Projectile projectile)
    {
        Destroy(projectile.gameObject);
        
        var damage = GetComponent<Damage>();
        TargetRef.ReceiveDamageSource(null, damage.GetNextDamageAndRoll(), GetComponent<MapObject>(), damage.Id, CreatureTeamId.Monsters, null);
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);

        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DefaultShakeEffect", Vector2.zero);
    }
}
