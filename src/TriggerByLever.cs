/*
 * Abstract base whose subclasses implement TriggerAction, which receives the source event
 * arguments.
 */
using UnityEngine;

public abstract class TriggerByLever : MonoBehaviour
{
    public abstract void TriggerAction(EventArguments sourceArgs);
}
