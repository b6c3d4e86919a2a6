/*
 * A one-shot trap switch. When a hero steps onto this object, it unsubscribes, deactivates itself
 * and queues a waiting event on the turn system. When the turn system runs that event, the switch
 * fires every TriggerArrowTrap at its linked stored position and queues a localized speech line
 * over the hero. Start must have run for the move subscription to exist.
 */
using Steamworks;
using Unity.Burst.CompilerServices;
using UnityEngine;

public class RemoteTrigger : MonoBehaviour
{
  

    void Start()
    {
        GetComponent<MapObject>().OnMapObjectMovedOnMe += TryToTriggerTrap;
    }

    public void OnTrigger(MapObject whoTriggerIt)
    {
        // The linked position's Floor selects which child of the Map transform holds the MapArea
        // to search. X and Y are cast to ints to form the cell.
        var triggerPosition = GetComponent<MapObjectProperties>().GetData_Position(MapData.StoredPropertyId.TileLink0_Position);
        //locate that object that must be trapped
        var trapsInPosition = SingletonMonoBehaviour<Map>.Instance.transform.GetChild((int)triggerPosition.Floor).GetComponent<MapArea>().TilesAt(new Vector2Int((int)triggerPosition.X, (int)triggerPosition.Y));
        for (int k = 0; k < trapsInPosition.Count; k++)
        {
            var triggerTrap = trapsInPosition[k].GetComponent<TriggerArrowTrap>();
            if (triggerTrap != null)
            {
                triggerTrap.OnTrigger(whoTriggerIt);
            }
        }

        var messageData = new MessageData();
        messageData.TargetRef = whoTriggerIt.transform;
        messageData.Message = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.ItsATrap");
        SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(messageData);
    }

    /// <summary>
    /// Heroes wearing the no-trigger item and non-heroes return early and leave the subscription in
    /// place, so a later step can still fire the switch.
    /// </summary>
    void TryToTriggerTrap(MoveStepArgs args)
    {
        if (BlackTile.IsHeroWhoStepedInWearingTrapNoTriggerItem(args.CreatureRef))
        {
            return;
        }

        //impossible, but just in case
        if (args.CreatureRef.GetComponent<Creature>().Team != CreatureTeamId.Heroes)
        {
            return;
        }
        // Unsubscribing before deactivation is what makes the switch fire only once.
        GetComponent<MapObject>().OnMapObjectMovedOnMe -= TryToTriggerTrap;
 
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(new WaitingEventData { ActionRef = OnWaitingEventExecuted, Args = new SearchArgs { CreatureRef = args.CreatureRef.GetComponent<Creature>() } });
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Expects SearchArgs, whose CreatureRef is the hero captured when the event was queued.
    /// </summary>
    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        var args = sourceArgs as SearchArgs;
        OnTrigger(args.CreatureRef.AsMapObject);
    }

   
}
