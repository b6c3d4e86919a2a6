/// <summary>
/// Sprite pose to show: default, attack or hurt.
/// </summary>
public enum SpriteStateId
{
	Default,
	Attack,
	Hurt
}
