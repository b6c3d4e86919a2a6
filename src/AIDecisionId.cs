public enum AIDecisionId
{
  /// <summary>
  /// None is zero, so a field of this type that is never set reads as None.
  /// </summary>
  None,
  RandomEnemiesInLine,
  CastWhereIAm,
  EnemiesRangedOrNoMovementRequired,
  RandomEnemyAdjacentToMyLocation,
  EnemyICanMoveAdjacentTo,
  EnemyAdjacentOrICanMoveAdjacentTo,
  ClosestEnemiesInSequenceInLine,
  // Used when I want to target a specific enemy.
  TargetSpecificEnemy,
}
