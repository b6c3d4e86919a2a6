using System;
using NaughtyAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Takes care about the creator cursor.
/// Cursor here is defined as the coordinates where the mouse over the creator map.
/// </summary>
public class CreatorCursor : SingletonMonoBehaviour<CreatorCursor>
{
    /// <summary>
    /// Its position is the base of the pivot used when rotating clothes.
    /// </summary>
    public GameObject Visuals;
    public LayerMask FloorCollisionLayer;

    /// <summary>
    /// The parent of the spawned preview prefabs
    /// </summary>
    public GameObject PrefabInstanceRootRef;

    /// <summary>
    /// Reference to the cursor root in order to be able to disable it when not needed.
    /// </summary>
    public GameObject CursorRoot;

    /// <summary>
    /// Holds the last cell hit and is not cleared when the mouse leaves the board, so check
    /// IsOverTile before using it.
    /// </summary>
    public Vector2Int CursorPosition { get; private set; }

    /// <summary>
    /// Gets a value indicating whether cursor points to an existing grid cell.
    /// </summary>
    public bool IsOverTile
    {
        // This mirrors the active state of CursorRoot, which Update toggles from the raycast each
        // frame.
        get { return CursorRoot.activeSelf; }
    }

    // Update is called once per frame
    private void Update()
    {
        // Undetermined inital value
        Vector3 hitPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        
        // First Person Perspective
        Ray ray = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenPointToRay(Input.mousePosition);
        // Only colliders on FloorCollisionLayer are considered.
        var hits = Physics.RaycastAll(ray, float.MaxValue, this.FloorCollisionLayer);

        var slotOnBoard = this.GetFromRaycast<MapObjectSlotOnBoard>(hits, ref hitPosition);
       
        // Hit with a slot on board
        if (slotOnBoard != null)
        {
            // Store the last cursor position
            CursorPosition = new Vector2Int(slotOnBoard.X, slotOnBoard.Y);

            // Just activate it once (don't do it every frame)
            if (!CursorRoot.activeSelf)
            {
                CursorRoot.SetActive(true);
            }

            // The cursor snaps to the cell's render position, not to the exact hit point.
            CursorRoot.transform.position = Queries.GetRenderCoordinatesFromGridCell(this.CursorPosition);
        }
        // Does not hit a slot on board (mouse is pointing elsewhere)
        else
        {
            // Just disable it once
            if (CursorRoot.activeSelf)
            {
                CursorRoot.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the closest component of type T.
    /// </summary>
    /// <param name="allHits"></param>
    /// <param name="hitPoint"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    private T GetFromRaycast<T>(RaycastHit[] allHits, ref Vector3 hitPoint) where T: MonoBehaviour
    {
        // Closest distance priority
        Array.Sort(allHits, (a, b) => a.distance.CompareTo(b.distance));
        for (int i = 0; i < allHits.Length; i++)
        {
            var hit = allHits[i];
            // Searching parents lets a collider on a child object resolve to the slot component
            // above it.
            var component = hit.collider.gameObject.GetComponentInParent<T>();

            // In order to ignore non relevant object types
            if (component == null)
                continue;

            // Since this is a picking, we might be focusing on a transparent pixel which would ignore the click
            if (Helper.IsPixelAreaVisibleEnough(hit.collider.GetComponent<Renderer>(), hit.textureCoord) == false)
                continue;

            // Returns the closest hit that passes both checks; null if none does.
            hitPoint = hit.point;
            return component;
        }

        return null;
    }

    /// <summary>
    /// Gets the prefab that is referenced in the cursor - This is the prefab picked to be built in the creator map.
    /// It is not the preview instance but the raw prefab reference instead.
    /// </summary>
    public GameObject ActivePrefab { get; private set; }

    /// <summary>
    /// Gets the instance of the active prefab.
    /// </summary>
    public GameObject CursorPrefabInstance { get; private set; }

    /// <summary>
    /// Gets a value that represent the prefab instance facing direction.
    /// </summary>
    public byte CursorPrefabInstanceRotation { get; private set; }

    /// <summary>
    /// Progress the current prefab instance to the next rotation available. If the instance reaches the end of settings, it rolls back ("0") to initial values.
    /// </summary>
    public void NextRotation()
    {
        // Nothing to rotate
        if (CursorPrefabInstance == null)
        {
            return;
        }

        // Different prefab objects have different ways to deal with rotations

        // 8 possible fixed rotations - these are typically objects placed on the floor that can be rotated
        var mapObjectRotation = CursorPrefabInstance.GetComponent<MapObjectRotation>();
        if (mapObjectRotation != null)
        {
            // Go to the next index, first rotation index is 0
            var nextRotationIndex = mapObjectRotation.ActiveRotationIndex;
            nextRotationIndex++;

            // Wraps after the last rotation, e.g. with 8 rotations, index 7 goes back to 0.
            if (nextRotationIndex >= mapObjectRotation.Rotations.Length)
            {
                nextRotationIndex = 0;
            }

            // Update the active rotation and save the index for this instance
            mapObjectRotation.ActivateRotation(nextRotationIndex, false);
            CursorPrefabInstanceRotation = nextRotationIndex;
        }
        else
        {
            // Clothes, only accepts 2 rotations that facing 2 different directions in the horizontal grid plane.
            var clothesObject = CursorPrefabInstance.GetComponent<CreatureClothes>();
            if (clothesObject != null)
            {
                // Cache the initial position
                var position = Visuals.transform.position;
                
                // Calculate the middle point between the initial position and the max width of the clothes
                Vector3 offsetPosition = position + Vector3.right * Queries.GridWidth * (clothesObject.Size - 1);
                // The pivot is halfway across the piece's width: Size 3 gives an offset of 5.6 * 2
                // = 11.2 along x, so the pivot sits 5.6 right of Visuals.
                Vector3 middlePoint = Vector3.Lerp(position, offsetPosition, 0.5f);
                // A 180° turn about the vertical axis means two presses restore the start pose;
                // the stored rotation toggles between 0 and 1 to match.
                CursorPrefabInstance.transform.RotateAround(middlePoint,Vector3.up,180);
                if (CursorPrefabInstanceRotation == 0)
                {
                    CursorPrefabInstanceRotation = 1;
                }
                else
                {
                    CursorPrefabInstanceRotation = 0;
                }
            }
        }
    }

    /// <summary>
    /// Sets instance of prefab that is referenced in the cursor - This is the prefab picked to be built in the creator map.
    /// It is not the preview instance but the raw prefab reference instead.
    /// </summary>
    public void SelectPrefab(GameObject newPrefab)
    {
        // Store the prefab to control the cursor
        ActivePrefab = newPrefab;
        // Reset because the new preview spawns with identity rotation.
        CursorPrefabInstanceRotation = 0;

        // When a new prefab is selected the other one is destroyed
        if (CursorPrefabInstance != null)
        {
            // Destroy takes effect at the end of the frame, so the reference is cleared now for
            // NextRotation to see no instance.
            Destroy(CursorPrefabInstance);
            CursorPrefabInstance = null;
        }

        // Generate a new instance (for preview)
        if (newPrefab != null)
        {
            // The preview is placed at the local origin of PrefabInstanceRootRef; selecting null
            // only clears the old preview.
            CursorPrefabInstance = Instantiate(ActivePrefab, PrefabInstanceRootRef.transform);
            CursorPrefabInstance.transform.localPosition = Vector3.zero;
            CursorPrefabInstance.transform.localRotation = Quaternion.identity;
        }
    }
}
