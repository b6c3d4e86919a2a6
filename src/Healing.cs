/*
 * Holds a healing amount rolled from MinAmount to MaxAmount, rolled once at Start and again each
 * time it is taken, so NextHealing previews the next heal.
 */
using UnityEngine;

public class Healing : MonoBehaviour
{
	public int MinAmount = 1;
	public int MaxAmount = 1;

	public int NextHealing { get; private set; }

    private void Start()
    {
		Roll();
    }

	public string GetTooltipFormat(int extraHealth = 0)
    {
		// For example, Min 2 and Max 4 with extraHealth 1 give "3-5".
		if (MinAmount == MaxAmount) return string.Format("{0}", MinAmount + extraHealth);
		return string.Format("{0}-{1}", MinAmount + extraHealth, MaxAmount + extraHealth);
	}

	void Roll() {
		NextHealing = RNG.Next(MinAmount, MaxAmount + 1);
    }

	public int GetNextHealingAndRoll()
	{
		int old = NextHealing;
		Roll();
		return old;
	}

	
}
