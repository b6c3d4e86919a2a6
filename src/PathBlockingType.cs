/// <summary>
/// Describes what's causing a tile to be un-passable.
/// </summary>
public enum PathBlockingType {
  /// <summary>
  /// None is zero, so tiles are passable by default.
  /// </summary>
  None,     // Passable
  Static,   // Blocked by something that's permanent, ex: decoration wall
  Dynamic,  // Blocked by something that can change status, ex: Door, Minion
}
