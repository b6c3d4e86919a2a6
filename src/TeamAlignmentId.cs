/// <summary>
/// Defines how the the team the assigned to a specific card will work.
/// </summary>
public enum TeamAlignmentId
{
	/// <summary>
	/// There will not be any restrictions, and will be able to target everyone
	/// </summary>
	None,
	/// <summary>
	/// Will only hurt the same team that the card belongs to.
	/// </summary>
	Neutral,
	/// <summary>
	/// Will affect the same team that the card belongs to
	/// </summary>
	Friends,
	/// <summary>
	/// Will affect the team that the card The card doesn't belong to.
	/// </summary>
	Enemies
}
