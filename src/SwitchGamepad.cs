/*
 * Declares a GamepadInput subclass that adds no members of its own.
 */
using UnityEngine;

public class SwitchGamepad : GamepadInput
{
 
}
