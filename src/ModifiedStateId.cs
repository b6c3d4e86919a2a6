/// <summary>
/// Names four states that block direct or indirect targeting, movement or power use.
/// </summary>
public enum ModifiedStateId {
  CannotBeTargetedDirectly,
  CannotBeTargetedIndirectly,
  CannotMove,
  CannotUsePowers
}
