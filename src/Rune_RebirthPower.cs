/*
 * Brings the owner's hero back once after death, as a freshly spawned starting hero on the same
 * cell and under the same player. Initialize hooks two health events: each health loss records the
 * owner's player, and reaching zero queues a waiting event in the turn system. When that event
 * runs, OnWaitingEventExecuted rebuilds the hero and gives it to the recorded player. The player
 * must therefore be saved by a health loss before death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rune_RebirthPower : BasePower
{
	private Player SavedPlayer;

	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
	}

	public override void Initialize()
	{
		OwnerRef.GetComponent<Health>().OnHealthReachedZero += OwnerDied;
		// Overwritten on every health loss, so it always holds the player from the latest hit.
		OwnerRef.GetComponent<Health>().OnHealthReduced += (args) => SavedPlayer = OwnerRef.GetComponent<Creature>().PlayerOwnerRef;
	}

	/// <summary>
	/// Unsubscribes at once so one death queues a single rebirth. The rebirth is queued only if the
	/// owner still holds this rune. The owner's player is kept from the last health loss, since
	/// death takes the creature from its player before this runs.
	/// </summary>
	private void OwnerDied(HealthChangedEventArgs args)
	{
		OwnerRef.GetComponent<Health>().OnHealthReachedZero -= OwnerDied;
		if (OwnerRef.GetComponent<Creature>().HasPowerType<Rune_RebirthPower>())
		{
			SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(new WaitingEventData
			{
				ActionRef = OnWaitingEventExecuted
			});
		}
	}

	private void OnWaitingEventExecuted(EventArguments sourceArgs)
	{
		int selectedIndex = 0;
		// Finds which selected starting hero matches the owner's asset id; if none matches, index
		// 0 stays and the first starting hero is spawned.
		for (int i = 0; i < HeroCamp.SelectedStartingHeroes.Length; i++)
		{
			if (HeroCamp.SelectedStartingHeroes[i].HeroData.Asset_Id == OwnerRef.GetComponentInChildren<CreatureClothes>(includeInactive: true).GetComponent<GlobalAssetId>().Id)
			{
				selectedIndex = i;
				break;
			}
		}
		GameObject gameObject = SingletonMonoBehaviour<Game>.Instance.SpawnHumanPlayerCharacter(selectedIndex);
		List<PowerSlot> powers = gameObject.GetComponent<Creature>().Powers;
		for (int j = 0; j < powers.Count; j++)
		{
			// Only the first power with this rune's id is removed, so the new hero does not carry
			// this rune.
			if (powers[j].PowerPrefabInstance.GetComponent<GlobalAssetId>().Id == GetComponent<GlobalAssetId>().Id)
			{
				powers.RemoveAt(j);
				break;
			}
		}
		// The new hero takes the dead owner's cell, and its visual position is then moved to
		// match.
		gameObject.GetComponent<MapObject>().GridPosition = OwnerRef.GetComponent<MapObject>().GridPosition;
		gameObject.GetComponent<MapObject>().SetVisualPositionToGridPosition();
		SavedPlayer.AddCreatureToMyCommand(gameObject.GetComponent<Creature>());
		SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(gameObject.GetComponent<MapObject>());
		gameObject.GetComponent<Creature>().RegisterWithTurnSystem();
		gameObject.GetComponent<CreatureAnimations>().SpawnFall();
		SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
	}

	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
		yield return null;
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}
