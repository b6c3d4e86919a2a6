/*
 * A lever that flips IsTriggered each time it is interacted with. It then queues a waiting event,
 * and when the turn system runs it, the Untriggered and Triggered object sets are swapped, a
 * linked TriggerByLever is activated and a sound plays. The link is resolved in Start from a
 * stored tile position, and Start does nothing while a Creator instance exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Lever : MonoBehaviour
{
	public GameObject[] Untriggered;
	public GameObject[] Triggered;

	public AudioClip[] OpenSfx;

	[Header("Debug")]
	public bool IsTriggered;

	public TriggerByLever TriggerableByLever;
	private void Start()
	{
		if (SingletonMonoBehaviour<Creator>.Instance)
		{
			return;
		}

		SubscribeToInteraction();

		MapData.LinkedPositionData position = GetComponent<MapObjectProperties>().GetData_Position(MapData.StoredPropertyId.TileLink0_Position);
		if (position != null)
		{
			// Floor is used as the child index of the Map's transform to pick the MapArea.
			var area = SingletonMonoBehaviour<Map>.Instance.transform.GetChild((int)position.Floor).GetComponent<MapArea>();
			Vector2Int p = new Vector2Int((int)position.X, (int)position.Y);
			TriggerableByLever = area.TileAt<TriggerByLever>(p, false);
		}
		else
		{
			Debug.Log("triggerable object not found!");
		}
	}
	public void SubscribeToInteraction()
	{
		GetComponent<InteractableMapObject>().OnInteract += TriggerObject;
	}

	private void TriggerObject(Creature creature)
	{
		// The state flips at once, but the visuals and the linked trigger change only when the
		// queued event runs.
		IsTriggered = !IsTriggered;
		Debug.Log(gameObject.name + ": creature flipped me: " + creature.name + " isTriggered: " + IsTriggered);

		WaitingEventData data = new WaitingEventData();
		data.ActionRef = OnWaitingEventExecuted;
		data.Args = new SearchArgs();
		((SearchArgs)data.Args).CreatureRef = creature;
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(data);
	}
	public void OnWaitingEventExecuted(EventArguments sourceArgs)
	{
		foreach (GameObject go in Untriggered)
		{
			go.SetActive(!IsTriggered);
		}
		foreach (GameObject go in Triggered)
		{
			go.SetActive(IsTriggered);
		}
		if (TriggerableByLever != null)
		{
			TriggerableByLever.TriggerAction(sourceArgs);
		}


		SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OpenSfx);
	}
}
