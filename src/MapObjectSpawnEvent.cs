/*
 * Base hook whose empty virtual OnSpawn subclasses can override.
 */
using UnityEngine;

public class MapObjectSpawnEvent : MonoBehaviour
{
    public virtual void OnSpawn()
    {
        
    }
}
