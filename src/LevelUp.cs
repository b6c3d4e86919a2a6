/*
 * Waits for a hero to move onto this object's action cell, then unsubscribes and queues a waiting
 * event on the turn system. When that event runs, it shows a "Level Up" text effect at this
 * object.
 */
using UnityEngine;

public class LevelUp : MonoBehaviour
{
	private void Start()
	{
		GetComponent<MapObject>();
		GetComponent<MapObject>().OnMapObjectMovedToActionCell += ActivateLevelUpScreen;
	}

	private void ActivateLevelUpScreen(MapObject mo)
	{
		Creature creature = mo.GetComponent<Creature>();
		// Only a creature on the Heroes team triggers it. Other map objects are ignored and the
		// subscription stays.
		if (creature == null || (creature != null && creature.Team != CreatureTeamId.Heroes))
		{
			return;
		}

		// The handler is removed before the event is queued, so it fires only once.
		GetComponent<MapObject>().OnMapObjectMovedToActionCell -= ActivateLevelUpScreen;

		WaitingEventData data = new WaitingEventData();
		data.ActionRef = OnWaitingEventExecuted;
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(data);
	}

	public void OnWaitingEventExecuted(EventArguments sourceArgs)
	{
		SingletonMonoBehaviour<Game>.Instance.PlayTextEffect(transform.position, "Level Up");
	}

}
