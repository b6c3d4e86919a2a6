/*
 * Hidden passage tile that moves a creature of its Team to a linked exit door. Outside the Creator
 * the visuals start hidden; OnDiscover shows them and subscribes Open to the action-cell event.
 * Open finds the exit door from the TileLink0_Position property and gathers free cells around it.
 * It then either runs the Teleport coroutine, holding an entry in CharacterTurnSystem.ActiveEvents
 * until it ends, or queues a blocked-path message.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SecretDoor : MonoBehaviour
{
    public CreatureTeamId Team = CreatureTeamId.Heroes;
    public AudioClip[] EnterSFX;
    public GameObject RootVisuals;

    private void Start()
    {
        // In the Creator the visuals are left as they are in the scene.
        if (Creator.Instance)
        {
            return;
        }

        RootVisuals.SetActive(false);
    }

    public void OnDiscover()
    {
        // The move handler is attached only here, so an undiscovered door ignores creatures.
        GetComponent<MapObject>().OnMapObjectMovedToActionCell += Open;
        RootVisuals.SetActive(true);
        GetComponent<MapObjectAnimations>().SpawnFall(false);
    }

    void Open(MapObject mapObject)
    {
        if (Team == mapObject.GetComponent<Creature>().Team)
        {
            MapData.LinkedPositionData data = GetComponent<MapObjectProperties>().GetData_Position(MapData.StoredPropertyId.TileLink0_Position);
            // The link stores floor, X and Y; the floor is the child index under the Map
            // transform.
            SecretDoor exitDoor = SingletonMonoBehaviour<Map>.Instance.transform.GetChild((int)data.Floor).GetComponent<MapArea>().TileAt<SecretDoor>(new Vector2Int((int)data.X, (int)data.Y), false);

            List<Vector2Int> exitLocations = GetPossibleCells(mapObject);
            if (exitLocations.Count > 0)
            {
                // This entry is removed as the last step of Teleport.
                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
                StartCoroutine(Teleport(mapObject, exitDoor, exitLocations));
            }
            else
            {
                MessageData message = new MessageData(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.TheOtherSideIsBlocked"), mapObject.transform);
                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(message);
            }
        }
    }

    /// <summary>
    /// Returns every cell adjacent to the exit door where the creature can stand per
    /// Queries.CanCreatureStandOnTile; an empty list makes Open show the blocked message. Derived
    /// doors may override which cells count.
    /// </summary>
    protected virtual List<Vector2Int> GetPossibleCells(MapObject mapObject)
    {
        MapData.LinkedPositionData data = GetComponent<MapObjectProperties>().GetData_Position(MapData.StoredPropertyId.TileLink0_Position);
        SecretDoor exitDoor = SingletonMonoBehaviour<Map>.Instance.transform.GetChild((int)data.Floor).GetComponent<MapArea>().TileAt<SecretDoor>(new Vector2Int((int)data.X, (int)data.Y), false);

        List<Vector2Int> cells = new List<Vector2Int>();
        for (int i = 0; i < Queries.AdjacentCells.Length; i++)
        {
            Vector2Int cell = exitDoor.GetComponent<MapObject>().GridPosition + Queries.AdjacentCells[i];
            if (Queries.CanCreatureStandOnTile(mapObject, cell))
            {
                cells.Add(cell);
            }
        }

        return cells;
    }

    IEnumerator Teleport(MapObject whoTeleported, SecretDoor exitDoor, List<Vector2Int> exitLocations)
    {
        // Waits one frame before the creature disappears.
        yield return null;

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(EnterSFX);

        whoTeleported.gameObject.SetActive(false);

        // An exit door inactive in the hierarchy gets the camera focus and has its cell visibility
        // reset and revealed, then one frame passes.
        if (exitDoor.gameObject.activeInHierarchy == false)
        {
            SingletonMonoBehaviour<CameraManagement>.Instance.FocusOnPosition(exitDoor.transform.position);

            var positions = new List<Vector2Int>();
            positions.Add(exitDoor.GetComponent<MapObject>().GridPosition);
            Map.Instance.MapAreaRef.ResetVisibilityForPoint(exitDoor.GetComponent<MapObject>().GridPosition);
            Map.Instance.MapAreaRef.Reveal(positions);

            yield return null;
        }

        // If the exit door is still undiscovered it is discovered now, and the coroutine waits
        // until the door's MapObjectAnimations leaves ActiveEvents.
        if (exitDoor.RootVisuals.activeSelf == false)
        {
            exitDoor.OnDiscover();
            var anim = exitDoor.GetComponent<MapObjectAnimations>();
            while (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Contains(anim))
            {
                yield return null;
            }
        }

        yield return new WaitForSeconds(0.1f);
        whoTeleported.gameObject.SetActive(true);

        // Move to one of the gridcells we found
        Vector2Int exitLocation = exitLocations[RNG.Next(0, exitLocations.Count)];
        // The creature lands on a randomly chosen free exit cell; its visual is snapped to the new
        // grid position before the spawn-fall animation.
        Map.Instance.MapAreaRef.ChangeMapObjectPosition(whoTeleported, exitLocation);
        whoTeleported.SetVisualPositionToGridPosition();
        whoTeleported.GetComponent<CreatureAnimations>().SpawnFall();

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
