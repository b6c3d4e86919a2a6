/// <summary>
/// Damage based health (Used for heroes)
/// Hit based health (Used for monsters)
/// </summary>
public enum HealthType {
  /// <summary>
  /// DamageBased is zero, so an unset health type is damage based.
  /// </summary>
  DamageBased,
  HitBased
}
