public enum GamepadButtonId {
  /// <summary>
  /// Unknown is pinned to 0, so a button that was never read is Unknown; the later values count up
  /// from 1.
  /// </summary>
  Unknown = 0,

  // letters follow Xbox controller layout for convenience
  A_or_CROSS,
  B_or_CIRCLE,
  X_or_SQUARE,
  Y_or_TRIANGLE,

  // not really specific to a particular controller design,
  // but these names were used in the controller code for a while
  START,
  SELECT,

  DPAD_LEFT,
  DPAD_UP,
  DPAD_RIGHT,
  DPAD_DOWN,

  LEFTBUMPER,
  RIGHTBUMPER,

  LEFTSTICK,
  RIGHTSTICK,

  LEFTSTICK_LEFT,
  LEFTSTICK_UP,
  LEFTSTICK_RIGHT,
  LEFTSTICK_DOWN,

  RIGHTSTICK_LEFT,
  RIGHTSTICK_UP,
  RIGHTSTICK_RIGHT,
  RIGHTSTICK_DOWN,

  CYCLE_L_R,

  LeftTriggerButton_or_ZL,
  RightTriggerButton_or_ZR,
  LeftStickAnalog,  // value could be a range -1..1 rather than just 0 or 1 like the other names
  RightStickAnalog, // value could be a range -1..1 rather than just 0 or 1 like the other names
}

public enum GamepadButtonSpecialId {
  None,
  JoystickContinuedMovement,
}

/// <summary>
/// Handlers receive the button, the pad that raised it, and a special id such as
/// JoystickContinuedMovement.
/// </summary>
public delegate void OnGamepadButtonEvent(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId);

public enum GamepadMovementType
{
	Standard,
	Inversed_Y,
	Inversed_X,
	Inversed_XY
}
