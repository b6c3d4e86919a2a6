/// <summary>
/// Used so we don't need to iterate through all the cards in the group
/// to know what type of card they represent. Provides faster checking than
/// obtaining the <see cref="Card.cardGroup"/> then checking that property for
/// which type the card represents.
/// </summary>
public enum CardGroupId : byte
{
  /// <summary>
  /// Backed by a byte; Unknown is zero, the value of a group that was never assigned.
  /// </summary>
  Unknown,
  AttackCard,
  HeroCard,
  PotionCard,
  EquipmentCard,
  RuneCard,
  ArtifactCard,
}
