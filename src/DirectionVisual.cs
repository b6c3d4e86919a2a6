/*
 * Places and rotates one direction marker on the grid. Show moves it to the cell that
 * Queries.GetFinalPositionFromDirectionOffset gives for a position and direction, then turns its
 * visual root to match, and Hide only deactivates the root. CalculateDirection turns a world hit
 * point on a map object into one of four directions by comparing the point's X and Z offsets from
 * the object's position.
 */
using UnityEngine;

public class DirectionVisual : SingletonMonoBehaviour<DirectionVisual>
{
    public GameObject VisualRoot;
    
    public void Show(Vector2Int position, RayCastHitFromDirectionId direction)
    {
        VisualRoot.SetActive(true);
        Vector2Int targetCell = Queries.GetFinalPositionFromDirectionOffset(position, direction); 
        // Cell coordinates become world X and Z scaled by GridSize, and adding GridHalfSize shifts
        // to the cell centre, e.g. cell (2,3) with GridSize 1 and GridHalfSize 0.5 gives (2.5, 0,
        // 3.5).
        transform.position = new Vector3(targetCell.x * MapObject.GridSize, 0, targetCell.y * MapObject.GridSize);
        transform.position += new Vector3(MapObject.GridHalfSize, 0, MapObject.GridHalfSize);

        Transform t = VisualRoot.transform;
        // Only the Y Euler angle is replaced; the X and Z of the current local rotation are kept.
        Vector3 rotation = t.localRotation.eulerAngles;

        if (direction == RayCastHitFromDirectionId.FromLeft)
        {
            rotation.y = -180;
        }else if (direction == RayCastHitFromDirectionId.FromTop)
        {
            rotation.y = 270;
        }else if (direction == RayCastHitFromDirectionId.FromRight)
        {
            rotation.y = 0;
        }else if (direction == RayCastHitFromDirectionId.FromBottom)
        {
            rotation.y = 90;
        }
        
        t.localRotation = Quaternion.Euler(rotation);
    }

    public void Hide()
    {
        VisualRoot.SetActive(false);
    }

    public RayCastHitFromDirectionId CalculateDirection(MapObject toReturn, Vector3 hitPoint)
    {
        float distX = Mathf.Abs(hitPoint.x - toReturn.transform.position.x);
        float distZ = Mathf.Abs(hitPoint.z - toReturn.transform.position.z);

        // The side of the object's centre picks Left or Right, and the larger offset decides
        // between that and Top or Bottom, with equal offsets going to Left or Right. A hit exactly
        // on the centre's X counts as the left side. E.g. offset (-0.1, +0.4) gives distX 0.1 <
        // distZ 0.4, so FromTop.
        if (hitPoint.x <= toReturn.transform.position.x)
        {
            if (hitPoint.z > toReturn.transform.position.z)
            {
                if (distX < distZ)
                {
                    return RayCastHitFromDirectionId.FromTop;
                }
                else
                {
                    return RayCastHitFromDirectionId.FromLeft;
                }
            }
            else
            {
                if (distX < distZ)
                {
                    return RayCastHitFromDirectionId.FromBottom;
                }
                else
                {
                    return RayCastHitFromDirectionId.FromLeft;
                }
            }
        }
        else
        {
            if (hitPoint.z > toReturn.transform.position.z)
            {
                if (distX < distZ)
                {
                    return RayCastHitFromDirectionId.FromTop;
                }
                else
                {
                    return RayCastHitFromDirectionId.FromRight;
                }
            }
            else
            {
                if (distX < distZ)
                {
                    return RayCastHitFromDirectionId.FromBottom;
                }
                else
                {
                    return RayCastHitFromDirectionId.FromRight;
                }
            }
        }
    }
}
