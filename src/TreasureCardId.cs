/// <summary>
/// Kinds of treasure card, with Unknown at the zero value.
/// </summary>
public enum TreasureCardId
{
  Unknown,
  Experience,
  Treasure,
  BlackPearl
}
