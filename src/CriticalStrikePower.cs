/// <summary>
/// Doubles damage on some of the owner's default normal weapon attacks: before damage applies, a
/// successful dice roll adds OriginalDamage as bonus, so an original 8 gains +8. After every such
/// attack, whatever the roll gave, the status icon is cleared and shown again only if
/// Dice.Preview() is true, the same test Initialize uses.
/// </summary>
public class CriticalStrikePower : BasePower
{
    public int TriggerEveryXRolls = 1;

    RandomDiceRollerTrueOrFalse Dice;
    
    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);

        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);

        if (Dice.Preview())
            AddAsActiveStatusPower();
    }

    public override string GetTooltipDescription(string baseText)
    {
        return base.GetTooltipDescription(string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls)));
    }

    void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs source = args as DamageSourceEventArgs;

        if (source.Attacker == OwnerRef && source.CardUsed != null && source.CardUsed.IsDefaultNormalWeaponCard())
        {
            if (Dice.Roll())
            {
                source.BonusDamage += source.OriginalDamage;
            }
            RemoveAsActiveStatusPower();
            if (Dice.Preview())
                AddAsActiveStatusPower();
        }
    }
}
