/*
 * This component shows or hides a room's game object. It can also show the rooms linked to it
 * through its layout data.
 */
using UnityEngine;

public class Room : MonoBehaviour
{
    public MapRandomLayoutGeneration.MapLayoutRoom LayoutRoom;

    public void HideRoomWithoutAttachments()
    {
        gameObject.SetActive(false);
    }

    public void ShowRoomWithoutAttachments()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Showing with attachments activates only attached rooms that are currently inactive, and it
    /// activates them without their own attachments. Visibility therefore spreads one step from
    /// this room and no further.
    /// </summary>
    public void ShowRoomWithAttachments()
    {
        gameObject.SetActive(true);

        for (int i = 0; i < LayoutRoom.AttachedRooms.Count; i++)
        {
            if (LayoutRoom.AttachedRooms[i].RoomRef.gameObject.activeSelf == false)
            {
                LayoutRoom.AttachedRooms[i].RoomRef.ShowRoomWithoutAttachments();
            }
        }
    }
}
