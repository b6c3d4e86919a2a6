public enum DungeonAreaExpandDirectionId {
  Left,
  Right,
  Top,
  Bottom,

  /// <summary>
  /// With four directions Count is 4, so indices 0 to 3 stay valid.
  /// </summary>
  Count // Keep count last, this is used as the size of the enum
}
