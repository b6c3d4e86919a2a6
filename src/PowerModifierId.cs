/// <summary>
/// Byte-sized markers attached to a power use, such as blocked, double attack or shield.
/// </summary>
public enum PowerModifierId : byte
{
  Blocked,
  WeaponKilled,
  DoubleAttack,
  BloodThirsty,
  InvalidForCounterAttack,
  WeaponFuryTurnStarted,
  WeaponFuryPostAttackTriggered,
  NoDoubleTriggerDataTag,
  Shield
}
