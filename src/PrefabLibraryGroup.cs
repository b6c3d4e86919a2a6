/// <summary>
/// Must exactly match the order of the tabs in PrefabLibraryName.
/// </summary>
public enum PrefabLibraryGroup : byte {
  /// <summary>
  /// Each value, from 0 to 7, is the position of its tab.
  /// </summary>
  General,
  Environment,
  Loot,
  Triggers,
  Connectors,
  Traps,
  Enemies,
  Decorations
}
