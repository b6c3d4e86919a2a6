/// <summary>
/// Chooses a dynamic or a fixed behavior constraint, with values 0 and 1.
/// </summary>
public enum BehaviorConstraint {
  Dynamic, Fixed,
}
