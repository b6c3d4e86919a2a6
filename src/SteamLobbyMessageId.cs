/// <summary>
/// Used for representing a Steam lobby message identification
/// </summary>
public enum SteamLobbyMessageId : byte
{
  /// <summary>
  /// Backed by a byte, so each id fits in one byte; the values run from 0 to 8.
  /// </summary>
  Chat,
  Kick,
  DisbandLobby,
  InitiateP2P,
  StartGame,
  Abandon,
  UpdateCharacterSlot,
  PlayerRequestQuest,
  PlayerRequestHero
}
