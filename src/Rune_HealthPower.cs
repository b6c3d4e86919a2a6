/*
 * Raises health once loading completes. Every creature under a non-ComputerDungeonMaster player,
 * except the owner, gains BonusPartyHealth. The owner gains BonusHealth. UseRoutine only keeps the
 * power in ActiveEvents for one frame.
 */
using System.Collections;
using UnityEngine;

public class Rune_HealthPower : BasePower
{
    public int BonusHealth = 1;
    public int BonusPartyHealth = 1;

    /// <summary>
    /// BonusHealth fills {0} and BonusPartyHealth fills {1}.
    /// </summary>
    public override string GetTooltipDescription(string baseText) => string.Format(baseText, BonusHealth, BonusPartyHealth);

    public override void Initialize()
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.LoadingCompleted, LoadingCompleted, this);
    }

    private void LoadingCompleted(EventArguments eventArgs)
    {
		HeroAttributes attrib = OwnerRef.GetComponentInChildren<HeroAttributes>();
		Creature ownerCreature = OwnerRef.GetComponent<Creature>();
		// we browse creatures under all human players' command
		for (int k = 0; k < SingletonMonoBehaviour<Game>.Instance.Players.Length; k++)
		{
			if (SingletonMonoBehaviour<Game>.Instance.Players[k].Id != PlayerId.ComputerDungeonMaster)
			{
				for (int j = 0; j < SingletonMonoBehaviour<Game>.Instance.Players[k].CreaturesUnderMyCommand.Count; j++)
				{
					Creature target = SingletonMonoBehaviour<Game>.Instance.Players[k].CreaturesUnderMyCommand[j];

					// apply party bonus.
					if (ownerCreature != target)
                    {
						// The owner is skipped in the party pass so it does not get the party
						// bonus on top of its own. IncreaseNoEvents is used for both increases.
						target.GetComponent<Health>().IncreaseNoEvents(BonusPartyHealth);
					}
				}
			}
		}

		// apply own bonus.
		ownerCreature.GetComponent<Health>().IncreaseNoEvents(BonusHealth);
    }

    /// <summary>
    /// Using the power has no effect beyond a one-frame entry in ActiveEvents. The health bonus
    /// comes only from the LoadingCompleted event.
    /// </summary>
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        yield return null;
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

}
