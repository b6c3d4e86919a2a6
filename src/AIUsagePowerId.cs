/// <summary>
/// Used to identify an AI configuration. 
/// 
/// This will be used to find a set of power usage entries
/// that describe how a creature with this configured AI should respond
/// to various opportunities.
/// </summary>
public enum AIUsagePowerId
{
  /// <summary>
  /// Unknown is zero, so a configuration that is never assigned reads as Unknown rather than as any
  /// real AI setup.
  /// </summary>
  Unknown,
  Self,
  EnemyMelee,
  EnemyRanged,
  AllyMelee,
  AllyRanged,
  EnemiesLineSequenceOrClosestOrAny,
  EnemiesInLineOrClosestOrAny,
  SelfOrAllyRanged,
  EnemyWithWeaponOrAlly,
  EmptyTileAroundEnemies,
  RandomEnemy,
}
