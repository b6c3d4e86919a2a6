/// <summary>
/// Adds a sanity effect to the ranged hit. After the base damage, a target that is still alive and
/// not a dummy is tested with `HeroAttributes.HelpePlay`. When that returns false, a waiting event
/// is queued that calls `SanityTrap.AttackEvent` with a `MoveStepArgs` for the target.
/// </summary>
public class WeaponRangedPower_Sanity : WeaponRangedPower
{
    protected override void OnReachedTarget(Projectile projectile)
    {
        base.OnReachedTarget(projectile);
        
        if (TargetCreature.GetComponent<Health>().IsDead) return;
        
        if (TargetCreature.GetComponentInChildren<CreatureClothes>().Category == CreatureCategoryId.Dummy) return;
        
        // Sanity test
        if (HeroAttributes.HelpePlay("SanityAttributeTest", TargetCreature.AsMapObject, HeroSkillId.Sanity, false) == false){
            if (TargetCreature.GetComponentInChildren<CreatureClothes>().Category != CreatureCategoryId.Dummy){
                MoveStepArgs args = new MoveStepArgs{CreatureRef = TargetCreature.AsMapObject};
                CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData
                {
                    ActionRef = (eventArgs) =>
                    {
                        SanityTrap.AttackEvent(eventArgs, this);
                    },
                    Args = args,
                });
            }
        }
    }
}
