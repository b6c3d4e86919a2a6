/// <summary>
/// Byte-sized creature category: minion, heroic or dummy.
/// </summary>
public enum CreatureCategoryId : byte
{
  Minion,
  Heroic,
  Dummy,
}
