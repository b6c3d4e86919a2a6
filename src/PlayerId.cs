/// <summary>
/// Byte-sized player slots: three numbered players and the computer dungeon master.
/// </summary>
public enum PlayerId : byte {
  Player1,
  Player2,
  Player3,
  ComputerDungeonMaster
}
