/// <summary>
/// Byte-sized result codes naming why a move, attack, interaction or power use cannot go ahead.
/// Values are implicit, so each one is its position in the list counted from zero.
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
  /// NoEnemiesInSight is 29. The inline index comments stop before it, so later values are found by
  /// counting on from here, for example OKWithMove at 38.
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
  NoLineOfSight,
  /// <summary>
  /// The Err-prefixed codes from here through ErrNotAdjacent hold values 50 to 60.
  /// </summary>
  ErrActionAlreadyDone,
  ErrNoPathFound,
  ErrPathHasTooManyNodes,
  ErrCannotWalkCell,
  ErrWrongTurnBattle,
  ErrWrongTurnExploration,
  ErrMustHaveVisionFromTargetCell,
  ErrMustHaveCharacter,
  ErrMustTargetDirectly,
  ErrNoLineOfSight,
  ErrNotAdjacent,
  SizeMustBeOne,
  TargetNotFound,
  FunctionTargetStackInvalid,
  InvalidTargetToUsePower,
  Unusable,
  CannotMove,
  CannotUseThePowerMora,
  /// <summary>
  /// The four PowerVerificationFailed codes hold values 68 to 71.
  /// </summary>
  PowerVerificationFailed_InvalidTargets,
  PowerVerificationFailed_CancelledQuery,
  PowerVerificationFailed_PresentationFailed,
  PowerVerificationFailed_TargetIsOutOfRange,
  NoSight,
  CanNotMoveThere,
  BAD_NO_TARGET,
  FAILED_TILE_BLOCKED_BY_MAP_OBJECT,
  InvalidTargetAttackingYourself,
  InvalidAttackToSoulboxedOrUntargetable,
  TryToAttackMoreThanOncePerTarget,
  NoTargets,
  NOT_APPLICABLE_TARGET_ALREADY_THE_POWER,
  /// <summary>
  /// Last member, value 81, which is well inside the byte range of 0 to 255. Adding a member
  /// anywhere but the end renumbers every member after it, so any stored or transmitted byte would
  /// then map to a different code.
  /// </summary>
  NOT_APPLICABLE_TARGET_SIZE_MISMATCH
}
