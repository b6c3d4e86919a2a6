/*
 * Declares a singleton MonoBehaviour that adds no members of its own.
 */
using UnityEngine;

public class SwitchSaveDataHandler : SingletonMonoBehaviour<SwitchSaveDataHandler>
{
  
}
