public enum PowerTargetPositionAlignmentId
{
  /// <summary>
  /// Any is zero, so an unset alignment allows every adjacent square.
  /// </summary>
  Any,      // Target can be any adjacent square around you
  Adjacent, // Target can only be N/W/E/S
  Diagonal, // Target can only be NW/NE/SE/SW
  None      // Target can only be in the same square as you
}
