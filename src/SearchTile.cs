/*
 * Links a trigger tile to a nearby Searchable and starts that search when a creature of the
 * matching Team uses the tile. Start picks the MapObject event by Id: arrival on the action cell
 * for Default, stepping onto the tile for InteruptMovement. It then scans neighbouring cells on
 * the same floor for the Searchable and, under the Creator, tints helper markers. A triggering
 * creature makes the tile unsubscribe, queue a WaitingEventData on CharacterTurnSystem and
 * deactivate itself. The queued OnWaitingEventExecuted then runs Searchable.Search, followed by
 * OnSearchTriggered.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SearchTile : MonoBehaviour
{
    public Searchable SearchableTile;
    public CreatureTeamId Team;
    public Action<EventArguments> OnSearchTriggered;
    public SearchTileType Id;


    #region Setup
    private void Start()
    {
        MapObject searchTileMapObject = GetComponent<MapObject>();

        if (Id == SearchTileType.Default)
        {
            searchTileMapObject.OnMapObjectMovedToActionCell += SearchObject;
        }
        else if (Id == SearchTileType.InteruptMovement)
        {
            searchTileMapObject.OnMapObjectMovedOnMe += SearchWithInterupt;
        }
       

        // The floor is the parent's sibling index, so the tile must sit directly under its floor
        // object; the same index selects the map area below.
        int floorId = searchTileMapObject.transform.parent.GetSiblingIndex();

        // Look for a searchable in the four cells around ourselves
        int searchablesFound = 0;

        List<Vector2Int> adjacentCells = new List<Vector2Int>();
        // A 1x1 tile uses the shared adjacent offsets; a larger tile uses four offsets covering
        // its origin cell and the next one along its rotation, e.g. rotation 0 checks (0,-1),
        // (1,-1), (0,1) and (1,1).
        if (searchTileMapObject.Size.Equals(Vector2Int.one))
        {
            adjacentCells.AddRange(Queries.AdjacentCells);
        }
        else if (GetComponent<MapObjectRotation>().ActiveRotationIndex == 0)
        {
            adjacentCells.Add(Vector2Int.down);
            adjacentCells.Add(Vector2Int.down + Vector2Int.right);
            adjacentCells.Add(Vector2Int.up);
            adjacentCells.Add(Vector2Int.up + Vector2Int.right);
        }
        else
        {
            adjacentCells.Add(Vector2Int.right);
            adjacentCells.Add(Vector2Int.right + Vector2Int.up);
            adjacentCells.Add(Vector2Int.left);
            adjacentCells.Add(Vector2Int.left + Vector2Int.up);
        }

        for (int i = 0; i < adjacentCells.Count; i++)
        {
            // If several neighbours hold a Searchable, the last one in list order is kept while
            // the counter still counts them all.
            Searchable searchable = Map.Instance.GetMapAreaByIndex(floorId).TileAt<Searchable>(searchTileMapObject.GridPosition + adjacentCells[i]);

            if (searchable != null)
            {
                SearchableTile = searchable;
                ++searchablesFound;
            }


            // Helpers are set only for 1x1 tiles and receive the running count, so with two hits
            // the first marker turns green (count 1) and the second red (count 2).
            if (Creator.Instance && searchTileMapObject.Size.Equals(Vector2Int.one) == true)
            {
                SetupVisualHelperForCreator(searchable, adjacentCells[i], searchablesFound);
            }
        }

        // Exactly one Searchable is expected around a 1x1 tile in play; larger tiles and the
        // Creator skip this check.
        if (searchablesFound != 1 && (Creator.Instance == false && searchTileMapObject.Size.Equals(Vector2Int.one) == true))
        {
            Debug.Log(gameObject.name + " Something went wrong with Search tile! Searchables found: " + searchablesFound);
        }
    }

    void SetupVisualHelperForCreator(Searchable tile, Vector2Int adjacentCell, int searchableCount)
    {
        // Helper child under the first child: 1 for down, 2 for right, 3 for up, 0 for any other
        // offset.
        int helperIndex = 0;
        if (adjacentCell.Equals(Vector2Int.down))
        {
            helperIndex = 1;
        }
        else if (adjacentCell.Equals(Vector2Int.right))
        {
            helperIndex = 2;
        }
        else if (adjacentCell.Equals(Vector2Int.up))
        {
            helperIndex = 3;
        }

        var root = transform.GetChild(0).GetChild(helperIndex);
        // A neighbour without a Searchable hides its marker; one with a Searchable is tinted green
        // only when it was the first found.
        if (tile)
        {
            var color = searchableCount == 1 ? Color.green : Color.red;
            root.GetComponentInChildren<TMP_Text>().color = color;

            var renderers = root.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].color = color;
            }
        }
        else
        {
            root.gameObject.SetActive(false);
        }
    }

    void SearchWithInterupt(MoveStepArgs args)
    {
        // When BlackTile.IsHeroWhoStepedInWearingTrapNoTriggerItem holds for the creature, the
        // step is ignored and the tile stays armed.
        if (Id == SearchTileType.InteruptMovement && BlackTile.IsHeroWhoStepedInWearingTrapNoTriggerItem(args.CreatureRef))
        {
        }
        else if (Team == args.CreatureRef.GetComponent<Creature>().Team)
        {
            Debug.Log(gameObject.name + ": someone moved on me");

            // Stops the mover on this tile and unsubscribes, so the tile fires only once.
            args.InterruptMovement = true;
            GetComponent<MapObject>().OnMapObjectMovedOnMe -= SearchWithInterupt;

            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add
                   (
                       new WaitingEventData()
                       {
                           ActionRef = OnWaitingEventExecuted,
                           Args = new SearchArgs()
                           {
                               CreatureRef = args.CreatureRef.GetComponent<Creature>(),
                           }
                       }
                   );

            gameObject.SetActive(false);
        }
    }
    #endregion

    #region Behaviour
    void SearchObject(MapObject mapObject)
    {
        Debug.Log("Search called");

        if (Team == mapObject.GetComponent<Creature>().Team)
        {
            Debug.Log(gameObject.name + ": someone moved on me");

            // A failed check plays the failure animation and queues the Searchable's failure
            // phrase over the creature, but leaves the handler subscribed so a later visit can try
            // again.
            if (this.SearchableTile.CanPerformSearch() == false)
            {
                SearchableTile.PlayAnimationForSearchFailure();

                MessageData messageData = new MessageData();
                messageData.TargetRef = mapObject.transform;
                messageData.Message = SearchableTile.GetPhraseForSearchFailure();

                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(messageData);
            }
            else
            {
                GetComponent<MapObject>().OnMapObjectMovedToActionCell -= SearchObject;
                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add
                    (
                        new WaitingEventData()
                        {
                            ActionRef = OnWaitingEventExecuted,
                            Args = new SearchArgs()
                            {
                                CreatureRef = mapObject.GetComponent<Creature>(),
                            }
                        }
                    );

                gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Callback for the queued waiting event: the Searchable acts first, then listeners are invoked
    /// with the same arguments.
    /// </summary>
    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        SearchableTile.Search(sourceArgs);
        OnSearchTriggered?.Invoke(sourceArgs);
    }

    public enum SearchTileType
    {
        Default,
        InteruptMovement,
    }
    #endregion
}
