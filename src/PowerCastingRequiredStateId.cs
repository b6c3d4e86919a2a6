/// <summary>
/// 
/// Used to define required conditions for powers and decisions
/// 
/// </summary>
public enum PowerCastingRequiredStateId : byte
{
  /// <summary>
  /// Backed by a byte, with twelve members numbered 0 to 11 in declaration order.
  /// </summary>
  MustBeInCombat,
  MustNotBeInCombat,
  MustHaveVisionOfTarget,
  MustHaveCharacter,
  CannotTargetSelf, // do not include self as a target when selecting targets
  MustBeSummonedInSkullOfFate,
  MustHaveEnemyCreaturesInMyVision,
  FloorCreatureCanStandOn,
  OnlyOneInstanceActive,
  MustTargetDirectly, // Prevents from targeting "Terrain"
  MustBeAdjacent,
  LineOfSightFromCastPositionToTargetPosition
}
