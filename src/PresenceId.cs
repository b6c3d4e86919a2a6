/// <summary>
/// Presence states: menu, loading, hero camp, creator or quest.
/// </summary>
public enum PresenceId {
  Menu,
  Loading,
  HeroCamp,
  Creator,
  Quest
}
