/*
 * Shows, hides and places the human player's in-game cursor every frame from the grid cell under
 * the pointer.
 */
using UnityEngine;

public class HumanPlayer : Player
{
    public DirectionVisual AttackFromVisualHelper;
    public InGameCursor Cursor;
    public Vector2 HandIndicatorWorldPos;

    public Vector2Int? CursorGridPosition;

    public Floor CursorFloorRaycast;

    private void Update()
    {
        // On gamepad, the cursor is hidden while the cards are shown and no target is being
        // chosen, while another player holds input, or while the victory or defeat screen is up.
        // It is still placed on CursorGridPosition even when hidden.
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() && CursorGridPosition.HasValue)
        {
            //Pointer is done via UI events.

            bool mustHideCursor = (SingletonMonoBehaviour<UIPowerManager>.Instance.CardsAreInVisiblePosition_Gamepad == true && SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot == null);

            mustHideCursor |= (SingletonMonoBehaviour<PlayerInput>.Instance.PlayerRef != this);

            mustHideCursor |= (SingletonMonoBehaviour<VictoryDefeatScreen>.Instance.IsVisible());

            if (mustHideCursor)
            {
                Cursor.gameObject.SetActive(false);
            }
            else
            {
                Cursor.gameObject.SetActive(true);
                float handElevation = 0;

                Cursor.SetHandElevation(handElevation);
            }
            Cursor.CursorPulseRootVisuals.transform.position = Queries.GetRenderCoordinatesFromGridCell(CursorGridPosition.Value);
            Cursor.HandIndicatorRoot.transform.position = HandIndicatorWorldPos;
        }
        else
        {
            // Otherwise the cursor is shown only while the floor raycast target is active; the
            // activeSelf checks avoid calling SetActive when nothing changes.
            if (CursorFloorRaycast != null && CursorFloorRaycast.gameObject.activeInHierarchy == true)
            {
                if (Cursor.gameObject.activeSelf == false)
                {
                    Cursor.gameObject.SetActive(true);
                }
                Cursor.transform.position = Queries.GetRenderCoordinatesFromGridCell(CursorGridPosition.Value);
            }
            else
            {
                if (Cursor.gameObject.activeSelf == true)
                {
                    Cursor.gameObject.SetActive(false);
                }
            }
        }
       
    }
}
