/*
 * An exit tile that reads its state from stored map properties, defaulting to Active when none is
 * stored. Decoration-only exits lose their outline and only log when used. On an active exit, the
 * dungeon master's creatures are ignored and summons are told they can't. Any other creature is
 * queued in Game's waiting list with the linked next-floor position, removed from turns, command
 * and the map, and deactivated. Game then checks whether to change floor.
 */
using Assets.SimpleLocalization.Scripts;
using UnityEngine;

public class ExitTile : MonoBehaviour
{
    public enum State : byte
    {
        Active,
        DecorationOnly
    }
    
    public State MyState
    {
        get
        {
            // The stored byte is cast straight to State, so 0 is Active and 1 is DecorationOnly.
            byte? v = GetComponent<MapObjectProperties>().GetData_Byte(MapData.StoredPropertyId.ExitTileState_Byte);
            if (v != null)
            {
                return (State)v;
            }
            else
            {
                return State.Active;
            }
        }
    }

    void Start()
    {
        SubscribeToInteraction();

        if (MyState == State.DecorationOnly)
        {
            MapObjectOutline outline = GetComponent<MapObjectOutline>();
            if (outline != null)
            {
                Destroy(outline);
            }
        }
    }

    public void SubscribeToInteraction()
    {
        GetComponent<InteractableMapObject>().OnInteract += OnInteract;
    }

    private void OnInteract(Creature c)
    {
        //if dungeon master, don't
        if (c.PlayerOwnerRef.Id == PlayerId.ComputerDungeonMaster) return;
        
        switch (MyState)
        {
            case State.Active:
            {
                if (c.IsSummon)
                {
                    MessageData d = new MessageData(LocalizationManager.Localize("CharacterSpeech.CantDoThat"), c.transform);
                    SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(d);
                }
                else
                {
                    MapData.LinkedPositionData nextFloorData = GetComponent<MapObjectProperties>().GetData_Position(MapData.StoredPropertyId.TileLink0_Position);

                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.HeroExit);
                    
                    Game.CreatureWaitingAtExitData data = new Game.CreatureWaitingAtExitData
                    {
                        CreatureRef = c,
                        OwnerRef = c.PlayerOwnerRef,
                        NextFloorData = nextFloorData
                    };
                
                    SingletonMonoBehaviour<Game>.Instance.CreaturesWaitingForExit.Add(data);
                    
                    // The creature is unregistered from turns and command before being deactivated
                    // and detached. The floor-change check runs last, after this creature is
                    // already in CreaturesWaitingForExit.
                    c.UnregisterWithTurnSystem();
                    c.PlayerOwnerRef.RemoveCreatureFromMyCommand(c);
                    c.gameObject.SetActive(false);
                    c.transform.SetParent(null);
                    SingletonMonoBehaviour<Map>.Instance.MapAreaRef.RemoveMapObject(c.GetComponent<MapObject>());
                    SingletonMonoBehaviour<Game>.Instance.ChangeFloorIfAllHeroesExited();
                }
                break;
            }
            case State.DecorationOnly:
            {
                Debug.Log("Decoration only");
                break;
            }
        }
	}
}
