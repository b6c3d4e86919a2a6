public enum HotkeyId
{
    None,
    MoveUp,
    MoveDown,
    MoveLeft,
    MoveRight,
    Menu,

    //KeyBindings, Start: Keyboard changeable
    MainActionButton,
    SecondaryActionButton,
    ThirdActionButton,
    FourthActionButton,
    FifthActionButton,
    SixthActionButton,
    SeventhActionButton,
    EighthActionButton,
    //KeyBindings, End: Keyboard changeable


    Delete,
    Select,

    /// <summary>
    /// Count is 16, one past Select, so it equals the number of hotkeys; add new hotkeys above it.
    /// </summary>
    Count //Last element, should be kept as it is
}
