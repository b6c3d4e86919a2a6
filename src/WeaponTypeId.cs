/// <summary>
/// Byte-sized weapon category, either normal or spear.
/// </summary>
public enum WeaponTypeId : byte
{
	Normal,
	Spear
}
