/// <summary>
/// Quality setting choices, ordered from High at zero down to Low at two.
/// </summary>
public enum OptionQualityLowMediumHigh
{
	High,
	Medium,
	Low
}
