/// <summary>
/// Picks one of three font roles: primary, secondary or header text.
/// </summary>
public enum FontType {
	Primary,
    Secondary,
    Header
}
