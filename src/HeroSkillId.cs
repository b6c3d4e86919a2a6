/// <summary>
/// Names seven hero skills, from courage and sanity to saves and initiative.
/// </summary>
public enum HeroSkillId
{
  Courage,
  Sanity,
  BaseDefence,
  BaseMagicResistance,
  SaveVsDeath,
  SaveVsTraps,
  Initiative
}
