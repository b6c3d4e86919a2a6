/*
 * Spawns a copy of the owner from SubTemplate each time the owner loses health to a damage source
 * and survives it. Duplicate collects every floored tile where the owner's footprint can stand and
 * picks one of them at random. It spawns the clone there, registers it as a summon, gives it the
 * owner's current health and puts it under the owner's player. It also copies the owner's
 * victory-objective flag. In a video build, entering combat spawns two clones, and spawn spots are
 * limited to two fixed tiles.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DuplicateOnHitPower : BasePower
{
    /// <summary>
    /// Prefab used for every clone.
    /// </summary>
    public GameObject SubTemplate;

    public override void Initialize()
    {
        MapEvents.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterReceiveDamageSource, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.EnterCombat, EnterCombat, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
    }

    private void EnterCombat(EventArguments args)
    {
        if (GameBoot.Instance.IsVideoBuild)
        {
            StartCoroutine(SpawnClones());
        }
    }
    private IEnumerator SpawnClones()
    {
        // The power stays in ActiveEvents for the whole staggered spawn: a 0.5 s pause, then two
        // clones, each followed by a random 0.7–0.9 s wait.
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < 2; i++)
        {
            Duplicate();
            yield return new WaitForSeconds(Random.Range(0.7f, 0.9f));
        }

        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
    private void ExitCombat(EventArguments args)
    {

    }
    private void OnAfterReceiveDamageSource(EventArguments args)
    {
        DamageSourceEventArgs data = args as DamageSourceEventArgs;
        // A hit that removes no health, or one that leaves the owner at zero health or below,
        // spawns no clone.
        if (data.Defender == OwnerRef && 
            data.HealthLostAfterDamage > 0 &&
            OwnerRef. GetComponent<Health>().Amount > 0)
        {
            Duplicate();
        }
    }
    private void Duplicate()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
        // Scans the whole map area and keeps each floored tile where the owner's Size fits
        // according to CanStandOnTile.
        List<Vector2Int> freeFloorTiles = new List<Vector2Int>();

        for (int x = 0; x < SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Width; x++)
        {
            for (int y = 0; y < SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Height; y++)
            {
                if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloor[x, y])
                {
                    if(Queries.CanStandOnTile(OwnerRef.Size, new Vector2Int(x,y), true))
                    {
                        freeFloorTiles.Add(new Vector2Int(x, y));
                    }
                }
            }
        }

        // In a video build the scanned list is discarded and replaced by whichever of two fixed
        // tiles are free; if neither is free, no clone appears.
        if (GameBoot.Instance.IsVideoBuild)
        {
            freeFloorTiles.Clear();
            if (Queries.CanStandOnTile(OwnerRef.Size, new Vector2Int(6, 5), true))
            {
                freeFloorTiles.Add(new Vector2Int(6, 5));
            }
            if (Queries.CanStandOnTile(OwnerRef.Size, new Vector2Int(12, 5), true))
            {
                freeFloorTiles.Add(new Vector2Int(12, 5));
            }
        }

        // With no candidate tile, nothing is spawned, although the sound effect above has already
        // played.
        if (freeFloorTiles.Count > 0)
        {
            Vector2Int spot = freeFloorTiles[RNG.Next(0, freeFloorTiles.Count)];

            Creature selfCreature = OwnerRef.GetComponent<Creature>();
            MapObjectProperties selfCreatureProperties = OwnerRef.GetComponentInChildren<MapObjectProperties>();

            GameObject obj = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.SpawnCreatureAt(SubTemplate, spot.x, spot.y);
            SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(obj.GetComponent<MapObject>());
            obj.GetComponent<Creature>().RegisterWithTurnSystem();
            obj.GetComponent<Creature>().IsSummon = true;

            // The clone starts at the owner's health after the hit; for example, an owner left at
            // 7 produces a clone at 7.
            obj.GetComponent<Health>().Set( OwnerRef.GetComponent<Health>().Amount );

            // The clone joins the owner's player, if any, so it fights on the same side.
            if (OwnerRef.GetComponent<Creature>().PlayerOwnerRef != null)
            {
                OwnerRef.GetComponent<Creature>().PlayerOwnerRef.AddCreatureToMyCommand(obj.GetComponent<Creature>());
            }

            obj.GetComponent<CreatureAnimations>().SpawnFall();
            MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.OnSummoned);

            MapObjectProperties props = obj.GetComponentInChildren<MapObjectProperties>();

            // The flag is copied only when the owner has a stored value for it. The clone's
            // VictoryObjective is initialized after this step either way.
            bool? victoryCheck = selfCreatureProperties.GetData_Bool(MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool);

            if(victoryCheck != null)
            {
                props.AddOrUpdateProperty_Bool(MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool, victoryCheck.Value);
            }

            props.GetComponent<VictoryObjective>().Initialize();
        }
    }
}
