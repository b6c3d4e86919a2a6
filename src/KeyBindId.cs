public enum KeyBindId
{
    None,
    ScrollUp,
    ScrollRight,
    ScrollLeft,
    ScrollDown,

    AlternativeScrollUp,
    AlternativeScrollRight,
    AlternativeScrollLeft,
    AlternativeScrollDown,

    ZoomIn,
    ZoomOut,
    CenterCamera,
    /// <summary>
    /// Count is 12, one past CenterCamera, so it equals the number of members.
    /// </summary>
    Count //Last element, should be kept as it is
}
