/// <summary>
/// Names the ways a level or world can be opened, created, played or saved.
/// </summary>
public enum PlayLevelId
{
  OpenMyWorldInLevelEditor,
  SteamWorld,
  Campaign,
  CreateNew,
  OpenMyWorldInPlayMode,
  SaveWorld
}
