/*
 * Pairs a character object with a start location trigger through two settable properties.
 */
using UnityEngine;

public class StartingCharacterTrigger : MonoBehaviour
{
    public StartLocationTrigger StartLocationTriggerRef { get; set; }

    public GameObject CharacterRef { get; set; }
}
