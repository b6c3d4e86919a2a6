/*
 * Turns a searched mirror into a spawner of a ghostly copy of the creature that searched it, and
 * exposes the copy logic to other callers. The first Search queues a waiting event on
 * CharacterTurnSystem. When that event runs, it plays a sound and starts CopyCreature on
 * Game.Instance. CopyCreature finds a free cell, either by scanning outward from the source or by
 * drawing from a caller's list. It then builds a Monsters-team summon from the source's prefab
 * with a ghost material and hands it to the computer dungeon master, while the source creature
 * sits in ActiveEvents.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Mirror : Searchable{
    public enum State {
        Unsearched, Searched
    }
    public State state = State.Unsearched;
    public AudioClip[] Sfx;

    public override void Search(EventArguments eventArguments) {
        base.Search(eventArguments);
        // base.Search runs on every search, but only the first one queues the copy; later searches
        // return here.
        if (state == State.Searched) {
            return;
        }

        state = State.Searched;
        WaitingEventData waitingEvent = new WaitingEventData();
        waitingEvent.ActionRef = OnWaitingEventExecuted;
        waitingEvent.Args = eventArguments;
        CharacterTurnSystem.Instance.WaitingEvents.Add(waitingEvent);
    }
    public void OnWaitingEventExecuted(EventArguments sourceArgs) {
        var creature = (sourceArgs as SearchArgs).CreatureRef;
        AudioManager.Instance.PlaySfx(Sfx);
        CopyCreatureAroundIt(creature);
    }

    public static void CopyCreatureAroundIt(Creature c, List<Vector2Int> emptyCells = null) {
        // The coroutine runs on Game.Instance because the method is static and needs a
        // MonoBehaviour host.
        Game.Instance.StartCoroutine(CopyCreature(c, emptyCells));
    }

    private static IEnumerator CopyCreature(Creature sourceCreature, List<Vector2Int> emptyCells = null) {
        CharacterTurnSystem.Instance.ActiveEvents.Add(sourceCreature);

        var sourcePos = sourceCreature.GetComponent<MapObject>().GridPosition;
        Vector2Int? targetPos = null;
        if (emptyCells == null) {
            // Checks each adjacent direction at distance a before moving further out, for a from 1
            // up to 9. For a = 2 it tests sourcePos + dir * 2. The break leaves only the direction
            // loop, and the targetPos check stops the outer loop.
            for (int a = 1; targetPos == null && a < 10; a++) {
                for (int i = 0; i < Queries.AdjacentCells.Length; i++) {
                    var pos = sourcePos + Queries.AdjacentCells[i] * a;
                    if (Map.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(pos)
                        && Map.Instance.MapAreaRef.HasBlockingDoor(pos) == false
                        && Map.Instance.MapAreaRef.TileAt<Creature>(pos, false) == false) {
                        targetPos = pos;
                        break;
                    }
                }
            }
        }
        else {
            var index = RNG.Next(0, emptyCells.Count);
            targetPos = emptyCells[index];
            // Removing the drawn cell means repeated calls with one list place each copy on a
            // different cell.
            emptyCells.RemoveAt(index);
        }

        if (targetPos == null) {
            Debug.Log($"No available position to spawn copy of creature: " + sourceCreature.name);
            CharacterTurnSystem.Instance.ActiveEvents.Remove(sourceCreature);
            yield break;
        }

        var newCreatureAsset = GameObject.Instantiate(PrefabLibrary.Instance.FindCharacter(sourceCreature.GetComponentInChildren<GlobalAssetId>().Id));
        var clothesPrefab = newCreatureAsset.GetComponentInChildren<CreatureClothes>();
        // The team, category and end-turn flag are set on the instantiated template before Spawn,
        // so the spawned creature starts as a Monsters minion without an automatic end-turn card.
        clothesPrefab.StartingTeam = CreatureTeamId.Monsters;
        clothesPrefab.Category = CreatureCategoryId.Minion;
        clothesPrefab.AutoAddEndTurnCard = false;

        SetGhostMaterial(clothesPrefab);

        var copyCreature = Map.Instance.MapAreaRef.Spawn(newCreatureAsset, targetPos.Value);
        copyCreature.GetComponent<Health>().Set(sourceCreature.GetComponent<Health>().Amount);
        copyCreature.GetComponentInChildren<CreatureClothes>().IsSummon = true;
        GameObject.Destroy(newCreatureAsset);
        Game.Instance.GetPlayer(PlayerId.ComputerDungeonMaster).AddCreatureToMyCommand(copyCreature.GetComponent<Creature>());

        copyCreature.GetComponent<Creature>().RegisterWithTurnSystem();
        Map.Instance.MapAreaRef.InsertMapObject(copyCreature.GetComponent<MapObject>());

        copyCreature.GetComponent<Creature>().AddNewPower(PrefabLibrary.Instance.OverwhelmPowerPrefab);
        // A frame passes after the copy is registered and inserted, and only then do its
        // spawn-fall animation and the OnSummoned world event run.
        yield return null;
        copyCreature.GetComponent<CreatureAnimations>().SpawnFall();
        MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.OnSummoned);
        yield return null;

        CharacterTurnSystem.Instance.ActiveEvents.Remove(sourceCreature);
    }

    public static void SetGhostMaterial(CreatureClothes clothesOfPrefab) {
        var prefabSpine = clothesOfPrefab.GetComponentInChildren<SpineAnimation>();
        var originalTexture = prefabSpine.PrimaryMaterialRef.mainTexture;

        // Cloning the ghost material and giving it the creature's own main texture keeps the
        // shared ghost material unchanged while the copy still looks like its source.
        var copyMaterial = GameObject.Instantiate(PlayerInput.Instance.GhostCharacterSpineMat);
        copyMaterial.mainTexture = originalTexture;
        prefabSpine.SetOriginalMaterial(copyMaterial);
    }
}
