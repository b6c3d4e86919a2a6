/// <summary>
/// Identifies the six shop triggers, from the elder to the wagon merchant.
/// </summary>
public enum ShopTriggerId {
	Elder,
	Trainer,
	Blacksmith,
	Gravedigger,
	Alchemist,
	WagonMerchant
}
