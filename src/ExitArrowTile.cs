/*
 * An exit arrow that refuses to be revealed with its room while a Door sits on its cell. Door
 * calls RevealNow after opening, which activates it and plays its fall-in animation.
 */
using UnityEngine;

public class ExitArrowTile : MapObjectSpawnEvent
{
    public GameObject Root;
    
    public override void OnSpawn()
    {
        base.OnSpawn();
        GetComponent<MapObject>().OnMapObject_RoomIsRevealing += OnRoomIsRevealing;
    }

    public void OnRoomIsRevealing(ShouldBeRevealedArgs args)
    {
        if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Door>(GetComponent<MapObject>().GridPosition) != null)
        {
            args.Reveal = false;
        }
    }

    void Start()
    {
        
    }

    public void RevealNow()
    {
        gameObject.SetActive(true);
        GetComponent<MapObjectAnimations>().SpawnFall(false);
    }
}
