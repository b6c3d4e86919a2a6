/*
 * Makes its owner a spawner that adds one creature beside it each time the battle turn order is
 * created while combat is on. Entering combat hooks SpawnEnemy to that event and leaving combat
 * unhooks it, and the owner's death removes every subscription. The creature type is read from a
 * byte stored on the owner's map object, and the static SpawnCreatureAroundMe does the placement.
 * Other powers call that static method too, so it depends only on the spawner passed in and its
 * owner.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnEnemiesPower : BasePower
{
	public enum EnemyTypeToSpawn
	{
		Chicken,
		ChickenExplosive,
		PremadeCreatureList
	}

	[Header("Premade Creature List (if using that option)")]
	public List<GameObject> PremadeCreatureList;

	[Header("Debug")]
	public GameObject EnemyPrefab;

	public EnemyTypeToSpawn EnemyType
	{
		get
		{
			// With no stored byte the spawner makes plain chickens.
			byte? data_Byte = OwnerRef.GetComponentInChildren<MapObjectProperties>().GetData_Byte(MapData.StoredPropertyId.SpawnerEnemyTypeToSpawn_Byte);
			if (data_Byte.HasValue)
			{
				return (EnemyTypeToSpawn)data_Byte.Value;
			}
			return EnemyTypeToSpawn.Chicken;
		}
	}

	public override void Initialize()
	{
		OwnerRef.GetComponent<Health>().OnHealthReachedZero += OwnerDied;
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.EnterCombat, ActivateSpawner, this);
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, DeactivateSpawner, this);
	}

	/// <summary>
	/// Subscribing per combat limits spawning to turn orders built during combat.
	/// </summary>
	private void ActivateSpawner(EventArguments args)
	{
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.DuringBattleTurnOrderCreated, SpawnEnemy, this);
	}

	private void DeactivateSpawner(EventArguments args)
	{
		SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.DuringBattleTurnOrderCreated, SpawnEnemy, this);
	}

	private void OwnerDied(HealthChangedEventArgs args)
	{
		OwnerRef.GetComponent<Health>().OnHealthReachedZero -= OwnerDied;
		SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, DeactivateSpawner, this);
		SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.EnterCombat, ActivateSpawner, this);
		SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.DuringBattleTurnOrderCreated, SpawnEnemy, this);
	}

	private void SpawnEnemy(EventArguments args)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		switch (EnemyType)
		{
		case EnemyTypeToSpawn.ChickenExplosive:
			EnemyPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.Find(PrefabLibrary.SkeletonChickenExplosiveId);
			break;
		case EnemyTypeToSpawn.Chicken:
			EnemyPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.Find(PrefabLibrary.SkeletonChickenId);
			break;
		// Each spawn takes the first entry and removes it unless it is the last, so the last entry
		// repeats: a list A, B gives A, then B every time after.
		case EnemyTypeToSpawn.PremadeCreatureList:
			EnemyPrefab = PremadeCreatureList[0];
			if (PremadeCreatureList.Count > 1)
			{
				PremadeCreatureList.RemoveAt(0);
			}
			break;
		}
		SpawnCreatureAroundMe(this, EnemyPrefab);
	}

	public static void SpawnCreatureAroundMe(BasePower spawner, GameObject prefab)
	{
		MapObject componentInParent = spawner.GetComponentInParent<MapObject>();
		Vector2Int gridPosition = componentInParent.GridPosition;
		List<Vector2Int> list = new List<Vector2Int>();
		// Builds 20 candidate cells, five in each direction, in order by distance: all four
		// directions at 1, then at 2, and so on. Left and up start past Size minus 1, so the
		// footprint reaches left and up from GridPosition; a 2×2 object at (5,5) first tries
		// (6,5), (3,5), (5,4) and (5,7).
		for (int i = 1; i < 6; i++)
		{
			list.Add(gridPosition + Vector2Int.right * i);
			list.Add(gridPosition + Vector2Int.left * (componentInParent.Size.x - 1) + Vector2Int.left * i);
			list.Add(gridPosition + Vector2Int.down * i);
			list.Add(gridPosition + Vector2Int.up * (componentInParent.Size.y - 1) + Vector2Int.up * i);
		}
		// Only the first valid cell gets a creature; if none of the 20 cells is valid, nothing
		// spawns.
		foreach (Vector2Int item in list)
		{
			if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.IsCreatureSpawnPositionValid(item))
			{
				GameObject obj = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Spawn(prefab, item);
				SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(obj.GetComponent<MapObject>());
				obj.GetComponent<Creature>().RegisterWithTurnSystem();
				obj.GetComponent<CreatureAnimations>().SpawnFall();
				if (spawner.OwnerRef.GetComponent<Creature>().PlayerOwnerRef != null)
				{
					spawner.OwnerRef.GetComponent<Creature>().PlayerOwnerRef.AddCreatureToMyCommand(obj.GetComponent<Creature>());
				}
				// The victory objective flag is copied only when the spawner has it, and the
				// copy's VictoryObjective is then initialized.
				bool? data_Bool = spawner.OwnerRef.GetComponentInChildren<MapObjectProperties>().GetData_Bool(MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool);
				if (data_Bool.HasValue)
				{
					obj.GetComponentInChildren<MapObjectProperties>().AddOrUpdateProperty_Bool(MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool, data_Bool == true);
					obj.GetComponentInChildren<VictoryObjective>().Initialize();
				}
				// The spawner plays a hit reaction toward the cell where the creature appeared.
				Vector2Int direction = Queries.GetDirection(gridPosition, item);
				spawner.StartCoroutine(spawner.OwnerRef.GetComponent<CreatureAnimations>().HitReaction(direction));
				break;
			}
		}
	}
}
