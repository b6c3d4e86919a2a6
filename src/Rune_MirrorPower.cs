/*
 * Summons a ghostly copy of the caster into a free cell near it and removes the copies it made
 * when the floor changes or combat ends. UseRoutine calls the static Duplicate, which finds a
 * cell, builds the copy from the source's prefab, copies selected cards, and registers the copy
 * with its player, the turn system and the map. Copies are kept in SpawnedObjects, the only state
 * shared between using the rune and the two event handlers. Duplicate does not read that list, so
 * it can be called on its own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rune_MirrorPower : BasePower
{
	/// <summary>
	/// Holds only copies made by this rune instance, and is emptied by both cleanup handlers.
	/// </summary>
	private List<Creature> SpawnedObjects = new List<Creature>();

	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
	}

	public override void Initialize()
	{
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ChangeFloor, ChangeFloor, this);
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, OnCombatExit, this);
	}

	private void ChangeFloor(EventArguments eventArgs)
	{
		// Copies already dead are skipped, and the list is cleared afterwards, so a copy is never
		// killed twice.
		for (int i = 0; i < SpawnedObjects.Count; i++)
		{
			if (!SpawnedObjects[i].GetComponent<Health>().IsDead)
			{
				SpawnedObjects[i].GetComponent<Creature>().DieManually(false, false);
			}
		}
		SpawnedObjects.Clear();
	}

	private void OnCombatExit(EventArguments eventArgs)
	{
		for (int i = 0; i < SpawnedObjects.Count; i++)
		{
			if (!SpawnedObjects[i].GetComponent<Health>().IsDead)
			{
				// Same cleanup as a floor change, but the first DieManually argument is true here.
				SpawnedObjects[i].GetComponent<Creature>().DieManually(true, false);
			}
		}
		SpawnedObjects.Clear();
	}

	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
		yield return null;
		// The copy joins the caster's own player and team and keeps hero cards, since
		// copyHeroCards is true.
		Creature item = Duplicate(args.Caster.GetComponent<Creature>(), args.Caster.GetComponent<Creature>().PlayerOwnerRef, args.Caster.GetComponent<Creature>().Team, copyHeroCards: true);
		// Duplicate can return null when no cell is free, so only real copies are tracked.
		if (item != null)
		{
			SpawnedObjects.Add(item);
		}
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}

	public static Creature Duplicate(Creature sourceCreature, Player newPlayer, CreatureTeamId team, bool copyHeroCards)
	{
		Vector2Int gridPosition = sourceCreature.GetComponent<MapObject>().GridPosition;
		Vector2Int? spawnCell = null;
		int distance;
		// Searches outward along each direction in Queries.AdjacentCells, scaled by distance 1
		// through 9, and stops at the first cell with explored, unblocked floor, no blocking door
		// and no creature. Cells between these straight lines are never tried, so at distance 2
		// only the doubled offsets are checked.
		for (distance = 1; spawnCell == null && distance < 10; distance++)
		{
			for (int i = 0; i < Queries.AdjacentCells.Length; i++)
			{
				Vector2Int candidateCell = gridPosition + Queries.AdjacentCells[i] * distance;
				if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(candidateCell) && !SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasBlockingDoor(candidateCell) && !SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(candidateCell))
				{
					spawnCell = candidateCell;
					break;
				}
			}
		}
		if (!spawnCell.HasValue)
		{
			Debug.Log("No available position to spawn copy of creature: " + sourceCreature.name);
			return null;
		}
		// A fresh instance of the source's prefab, found by its asset id, serves as a template, so
		// the team and category edits below affect neither the prefab nor the source.
		GameObject template = Object.Instantiate(SingletonMonoBehaviour<PrefabLibrary>.Instance.Find(sourceCreature.GetComponentInChildren<GlobalAssetId>().Id));
		CreatureClothes templateClothes = template.GetComponentInChildren<CreatureClothes>();
		templateClothes.StartingTeam = team;
		// A copy on the monster team becomes a minion and gets no automatic end-turn card.
		if (team == CreatureTeamId.Monsters)
		{
			templateClothes.Category = CreatureCategoryId.Minion;
			templateClothes.AutoAddEndTurnCard = false;
		}
		// Spawn takes the edited template as its prefab, so its settings must be made before this
		// call; the template is destroyed once the cards are copied.
		GameObject copy = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Spawn(template, spawnCell.Value);
		// This one power id is never given to the copy.
		AssetId excludedPowerId = new AssetId(133944563189153321L);
		for (int j = 0; j < sourceCreature.Powers.Count; j++)
		{
			bool alreadyHasPower = false;
			AssetId id = sourceCreature.Powers[j].PowerPrefabInstance.GetComponent<GlobalAssetId>().Id;
			if (id == excludedPowerId)
			{
				continue;
			}
			// Comparing against the copy's own powers means a card the prefab already grants is
			// not added a second time.
			for (int k = 0; k < copy.GetComponent<Creature>().Powers.Count; k++)
			{
				if (copy.GetComponent<Creature>().Powers[k].OriginalPrefabRef.GetComponent<GlobalAssetId>().Id == id)
				{
					alreadyHasPower = true;
					break;
				}
			}
			if (alreadyHasPower)
			{
				continue;
			}
			// When hero cards are not wanted, any card listed among the copy's HeroCards is left
			// out.
			if (!copyHeroCards)
			{
				bool inCopyHeroCards = false;
				CreatureClothes copyClothes = copy.GetComponentInChildren<CreatureClothes>();
				for (int l = 0; l < copyClothes.HeroCards.Length; l++)
				{
					if (copyClothes.HeroCards[l].GetComponent<GlobalAssetId>().Id == id)
					{
						inCopyHeroCards = true;
						break;
					}
				}
				if (inCopyHeroCards)
				{
					continue;
				}
			}
			// Only hero and attack cards are copied; cards of any other group stay with the
			// source.
			if (sourceCreature.Powers[j].PowerPrefabInstance.Group == CardGroupId.HeroCard || sourceCreature.Powers[j].PowerPrefabInstance.Group == CardGroupId.AttackCard)
			{
				copy.GetComponent<Creature>().AddNewPower(sourceCreature.Powers[j].OriginalPrefabRef);
			}
		}
		Object.Destroy(template);
		if (newPlayer != null)
		{
			newPlayer.AddCreatureToMyCommand(copy.GetComponent<Creature>());
		}
		copy.GetComponent<Creature>().RegisterWithTurnSystem();
		SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(copy.GetComponent<MapObject>());
		// The copy starts with the source's current health, not its starting health.
		copy.GetComponent<Health>().Set(sourceCreature.GetComponent<Health>().Amount);
		Mirror.SetGhostMaterial(copy.GetComponentInChildren<CreatureClothes>());
		copy.GetComponent<CreatureAnimations>().SpawnFall();
		copy.GetComponentInChildren<CreatureClothes>().IsSummon = true;
		SingletonMonoBehaviour<MapEvents>.Instance.RaiseWorldEvent(GameServerObjectEventId.OnSummoned);
		return copy.GetComponent<Creature>();
	}
}
