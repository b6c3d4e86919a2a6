/// <summary>
/// Health event modifier with a single member, CheatDeath, at value zero.
/// </summary>
public enum HealthEventModifierId {
  CheatDeath
}
