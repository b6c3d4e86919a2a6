/// <summary>
/// Byte-sized kind of damage: body, magic, chaos or stun.
/// </summary>
public enum DamageId : byte
{
	Body,
	Magic,
	Chaos,
	Stun
}
