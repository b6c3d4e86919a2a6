/// <summary>
/// Chooses between the default card display height and a mode that shows card titles.
/// </summary>
public enum CardsVisibilityHeightMode
{
	Default, VisibleTitles
}
