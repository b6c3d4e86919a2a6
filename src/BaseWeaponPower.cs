using UnityEngine;

/// <summary>
/// Represents a base class for weapon powers in the game.
/// </summary>
public abstract class BaseWeaponPower : BasePower
{
    /// <summary>
    /// Gets the tooltip description for the weapon power.
    /// </summary>
    /// <param name="baseText">The base text.</param>
    /// <returns>The tooltip description.</returns>
    public override string GetTooltipDescription(string baseText)
    {
        // Description text is a format string whose {0} is filled from the Damage component, which
        // must be present on the same object.
        return string.Format(baseText, GetComponent<Damage>().GetTooltipFormat());
    }
}
