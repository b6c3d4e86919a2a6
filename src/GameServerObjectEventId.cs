using UnityEngine;

/// <summary>
/// Each member's trailing comment lists the arguments it is raised with, and handlers must read
/// them in that order.
/// </summary>
public enum GameServerObjectEventId
{
  OnBeforeApplyDamageSource, // arguments: <event sender> <DamageSource>
  OnAfterReceiveDamageSource, // arguments: <event sender> <DamageSource> <DamageResult>
  EnterCombat, // arguments: <event sender> <DungeonMasterTeamId> <HeroTeamId>
  ExitCombat, // arguments: <event sender>
  ChangeFloor, // arguments: <event sender>
  CombatTurnAdvancedToNextRound, // arguments: <event sender>
  LoadingCompleted, // arguments: <event sender>
  AIAboutToUsePower, // arguments: <CreatureController>[AI] <MapObjectController>[TargetObject]
  CreatureChangedPosition, // arguments: <event sender> <MapPosition> created after the changed position
  CreatureDied, // arguments: <event sender> <DamageSource>
  OnSummoned, // arguments: <event sender> <MapPosition>
  OnRecruited, // arguments: <event sender>
  DuringBattleTurnOrderCreated, // arguments: <event sender>, <CreatureController>[Carrier]
  OnRoomRevealed, // arguments: <event sender>
  /// <summary>
  /// Count is 14, the number of events above it.
  /// </summary>
  Count // keep last
}
