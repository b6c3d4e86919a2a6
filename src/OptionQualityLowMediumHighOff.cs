/// <summary>
/// Same three quality levels as the shorter set, plus Off at value three.
/// </summary>
public enum OptionQualityLowMediumHighOff
{
	High,
	Medium,
	Low,
	Off
}
