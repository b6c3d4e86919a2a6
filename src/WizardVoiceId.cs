/// <summary>
/// Moments that call for a wizard voice line, from entering the game to hero announcements.
/// </summary>
public enum WizardVoiceId
{
  EnterGame,
  EnterCombat,
  NewCombatRound,
  ExitCombat,
  CallHeroInSkull,
  AnounceSkullOfFateRoll,
  HeroAnouncement
}
