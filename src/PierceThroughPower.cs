/*
 * Declares a weapon power that adds no members beyond WeaponPower.
 */
using UnityEngine;

public class PierceThroughPower : WeaponPower
{
}
