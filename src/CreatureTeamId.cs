/// <summary>
/// Names the three sides a creature can belong to, with Neutral at zero.
/// </summary>
public enum CreatureTeamId
{
  Neutral,
  Monsters,
  Heroes
}
