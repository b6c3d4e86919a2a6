/// <summary>
/// Backed by a byte. The trailing numbers record each value, so inserting a member shifts every
/// later value and leaves those numbers wrong.
/// </summary>
public enum FunctionResultId : byte {
  OutOfRange,               // 0
  MustBeAdjacent,
  MustNotBeAdjacent,    // 2
  OutOfMoves,               // 3
  OutOfActions,             // 4
  MayOnlyCastOneSpell,            // 5
  CantDoThatWhileDead, //6
  TargetIsDead,                  // 7
  MustStayInVisibleDistance,  // 8
  NoPathToTarget,             // 9
  NotEnoughMovementRemainingToReachTarget,  // 10
  ThisSpellHasNoEffect, // 11
  OnlyFriendslyUnits, // 12
  OnlyEnemiesUnits, // 13
  MustDeployOnEmptyTile, // 14
  MustDeployOnEntranceTile, // 15
  InvalidTarget, // 16
  TooCloseToTarget, // 17
  Busy, //18
  CantDoThatInCombat, // 19
  AlreadyInThatPosition, // 20
  MustBeInsideSkullOfFate, // 21
  LocationIsBlocked, // 22
  CanOnlyBeUsedInCombat, // 23
  NotYourTurn, // 24
  CantAttackSelf, // 25
  CanNotBeUsedDuringCombat, //26
  BarrelNotFound, // 27
  NoVisionWithTarget, // 28
  /// <summary>
  /// Numbering continues here from 29 up to NoLineOfSight at 49.
  /// </summary>
  NoEnemiesInSight,
  AlreadyActivePower,
  ObjectNotInPlay,
  CantPushThat,
  CantDoThatWhileStunned,
  OnlyOneInstanceActive,
  LimitReached,
  NothingToLoot,
  AlreadyOpen,
  OKWithMove,
  TargetAlreadySelected,
  CreatureHasNoWeapon,
  CantDoThatWhileFrozen,
  CannotBeTargetedDirectly,
  CannotUsePowers,
  EnemySizeTooLarge,
  HealingTooMuchHealth,
  TargetHasNoWeaponAttacks,
  NoCreatureOnSquare,
  ItsAlreadyAChicken,
  NoLineOfSight
}
