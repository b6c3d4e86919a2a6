/// <summary>
/// Identifies the game's achievements by implicit values that start at zero.
/// </summary>
public enum Achievement
{
  DefeatGulak,
  ClickXCoinsInPouch,
  UnlockTowerOfMirrors,
  RescueLady,
  RescuePrince,
  WinAllQuests,
  KillButcherBoss,
  CompleteTutorial,
  UnlockLaboratory,
  UnlockAllRunes,
  UnlockAllPotions,
  UnlockAllEquipment,
  UnlockTreasureRoom2,
  LootTreasureRoom1,
  KillBoneDragon,
  KillRedMage,
  /// <summary>
  /// Equals 16, the number of achievements listed above it.
  /// </summary>
  COUNT
}
