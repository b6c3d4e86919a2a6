/*
 * Raises the damage range of every magic damage card held by creatures under command of each
 * player except the computer dungeon master, once loading completes. Using the rune itself only
 * keeps it listed in the turn system's ActiveEvents across one yielded frame.
 */
using System.Collections;
using UnityEngine;

public class Rune_MagicDamagePower : BasePower
{
	public int BonusDamage = 1;

	public override string GetTooltipDescription(string baseText)
	{
		return string.Format(baseText, BonusDamage);
	}

	public override void Initialize()
	{
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.LoadingCompleted, LoadingCompleted, this);
	}

	private void LoadingCompleted(EventArguments eventArgs)
	{
		// Walks players, then their commanded creatures, then each creature's powers, and changes
		// only the Damage component on each power's prefab instance.
		for (int i = 0; i < SingletonMonoBehaviour<Game>.Instance.Players.Length; i++)
		{
			if (SingletonMonoBehaviour<Game>.Instance.Players[i].Id == PlayerId.ComputerDungeonMaster)
			{
				continue;
			}
			for (int j = 0; j < SingletonMonoBehaviour<Game>.Instance.Players[i].CreaturesUnderMyCommand.Count; j++)
			{
				Creature creature = SingletonMonoBehaviour<Game>.Instance.Players[i].CreaturesUnderMyCommand[j];
				creature.GetComponentInChildren<HeroAttributes>();
				for (int k = 0; k < creature.Powers.Count; k++)
				{
					Damage component = creature.Powers[k].PowerPrefabInstance.GetComponent<Damage>();
					if (!(component == null) && component.Id == DamageId.Magic)
					{
						// Both ends move by the same bonus, so with BonusDamage 1 a magic range of
						// 2 to 4 becomes 3 to 5.
						component.MinAmount += BonusDamage;
						component.MaxAmount += BonusDamage;
					}
				}
			}
		}
	}

	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
		yield return null;
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}
