/// <summary>
/// Defines how pathfinding should behave when your pathfinding to a desination
/// would bring you adjacent to an allied wall spot - where you would bounce back
/// and forth but never arrive at the target (which is not allowed).  This enum
/// controls whether you are permitted to path through your allies or not.
/// </summary>
public enum PathSearchStyleId {
  /// <summary>
  /// NoWalkingOverAllies is zero, so an unset style forbids paths that walk over allies.
  /// </summary>
  NoWalkingOverAllies,
  WalkOverAllies,
  WalkOverAlliesIfPathTooFar,
}
