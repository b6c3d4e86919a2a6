/*
 * Holds the interaction callback and the approach mode that Interact reads.
 */
using UnityEngine;

public class InteractableMapObject : MonoBehaviour
{
	public System.Action<Creature> OnInteract;
	public bool GoToClosestPoint;
}
