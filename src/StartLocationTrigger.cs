/*
 * Holds a runtime-only character reference; NonSerialized keeps it out of serialized scene data.
 */
using UnityEngine;

public class StartLocationTrigger : MonoBehaviour
{
    [System.NonSerialized] public GameObject CharacterRef;
}
