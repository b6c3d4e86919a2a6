/// <summary>
/// Names modifiers on a damage source, from backstab and critical strike to misses, blocks and
/// resists.
/// </summary>
public enum DamageSourceModifierId {
  Backstab,
  CriticalStrike,
  PiercesBlock,
  Missed,
  Evasion,
  NoDamage,
  Blocked,
  IgnoreArmor,
  MagicResist
}
