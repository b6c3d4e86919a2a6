public enum PowerTargetAcquireId
{
  /// <summary>
  /// None is zero. The two entries ending in AndPositionToMove first gather locations and then one
  /// position to move to.
  /// </summary>
  None,
  AdjacentManualFromPositionAndDirection,
  AdjacentManualSelectTargetAndFromPosition,
  AdjacentAutomatic,
  MoveToTargetLocation,
  NTargets, // Gets a specific number of targets
  CreatureAndTargetLocation,
  LineDirection,
  CastToPositionWithDirection, // Gets a direction and the position around you in a radius
  TargetLocationAndPositionToMove,  // Gets a <numTargets> locations then a single target to move to a position adjacent to that spot - assumes all powers target locations for now
  NTargetsAndPositionToMove,  // Gets <numTargets> locations then another position to move to an adjacent position - assumes all powers target locations for now
}
