/*
 * Keeps a list of listeners, each keyed by event id, callback and owner object, and calls every
 * matching callback when an event is raised with optional arguments. Unsubscribe and
 * RaiseWorldEvent both loop over a copy of the list, so callbacks can subscribe or unsubscribe
 * during a raise without breaking the loop.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapEvents : SingletonMonoBehaviour<MapEvents>
{
    public class EventListenerData
    {
        public object  Owner;
        public GameServerObjectEventId EventId;
        public OnEvenTriggeredDelegate Callback;
    }
    
    private List<EventListenerData> GameObjectEventListeners = new List<EventListenerData>();

    /// <summary>
    /// Duplicates are allowed, and the same triple added twice is called twice per raise.
    /// </summary>
    public void Subscribe(GameServerObjectEventId eventId, OnEvenTriggeredDelegate callback, object owner)
    {
        GameObjectEventListeners.Add(new EventListenerData()
        {
            EventId = eventId,
            Callback = callback,
            Owner = owner
        });
    }

    /// <summary>
    /// Removes every entry matching all three values, comparing the owner by reference; nulling the
    /// callback makes a raise that is already looping over its own copy skip the removed entry.
    /// </summary>
    public void Unsubscribe(GameServerObjectEventId eventId, OnEvenTriggeredDelegate callback, object owner)
    {
        var copy = new List<EventListenerData>(GameObjectEventListeners);
        for (int i = 0; i < copy.Count; i++)
        {
            if (copy[i].EventId == eventId
                && copy[i].Callback == callback
                && copy[i].Owner == owner)
            {
                copy[i].Owner = null;
                copy[i].Callback = null;
                GameObjectEventListeners.Remove(copy[i]);
            }
        }
    }

    public void RaiseWorldEvent(GameServerObjectEventId eventId, EventArguments eventArgs = null)
    {
        var copy = new List<EventListenerData>(GameObjectEventListeners);
        for (int i = 0; i < copy.Count; i++)
        {
            if (copy[i].EventId == eventId && copy[i].Callback != null)
            {
                // Listeners added during this raise are not in the copy, so they are first called
                // on the next raise.
                copy[i].Callback(eventArgs);
            }
        }
    }
}

public class DefaultEventData : EventArguments
{
    public MapObject MapObject;

    public DefaultEventData(MapObject mapObject)
    {
        this.MapObject = mapObject;
    }
}

public class CreatureChangedPositionEventData : EventArguments
{
    public MapObject MapObject;
}
public class CreatureDiedEventData: EventArguments
{
    public Creature CreatureRef;
}
public class CreatureRecruitedEventData : EventArguments
{
    public Creature CreatureRef;
}
