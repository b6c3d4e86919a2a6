/// <summary>
/// Keeps track of the list that the <see cref="ShopItem"/> belongs to
/// for <see cref="ShopTrigger"/>
/// </summary>
public enum ShopItemType
{
    /// <summary>
    /// Equipment is zero, so an unset item belongs to the equipment list.
    /// </summary>
    Equipment,
    Potion,
    Rune,
    HeroCard
}
