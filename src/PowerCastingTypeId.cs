/// <summary>
/// 
/// Used for defining the type of power that we are creatings.
/// 
/// A NoTarget-power are power that doesn't have any target-selecting (And will target yourself)
/// E.g Healing Potion
/// 
/// A CastOnGround is a power that will be target by clicking on the dungeon map.
/// E.g Scroll of Glurch
/// 
/// </summary>
public enum PowerCastingTypeId
{
  /// <summary>
  /// NoTarget is zero, so an unset casting type acts on the caster.
  /// </summary>
  NoTarget,
  CastOnGround,
  Passive
}
