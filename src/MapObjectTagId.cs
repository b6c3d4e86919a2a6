/// <summary>
/// Tags that control how a map object appears when its room is revealed, with None at zero.
/// </summary>
public enum MapObjectTagId {
  None,
  DropBounceRevealAnimation,
  AlphaBlendingRevealAnimation,
  StayHiddenWhenRoomRevealed,
}
