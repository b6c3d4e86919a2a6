/// <summary>
/// Byte-sized rule for picking which enemy the AI attacks: closest, random, lowest or highest
/// health, or closest in line.
/// </summary>
public enum AIAttackStrategyId : byte {
  AttackClosestEnemy,
  AttackRandomEnemy,
  AttackLowerstHealthEnemy,
  AttackHighestHealthEnemy,
  AttackClosestEnemyInLine
}
