/// <summary>
/// Use for the different types of match packets could send over a P2P session.
/// </summary>
public enum SteamMatchPacketId : byte
{
  /// <summary>
  /// Backed by a byte; Empty is zero, so a zeroed id reads as Empty.
  /// </summary>
  Empty,
  InputCommand_Move,
  InputCommand_UsePower,
  InputCommand_ChangeActiveCharacter,
  InputCommand_Interact,
  InputCommand_SkullFate,
  InputCommand_EndTurn,
  HeroCamp_HeroSlotUpdate,
  CursorGridPosition,
  InputCommand_AddNewPower,
}
