/*
 * Shows at most one of four diagonal child objects, the one matching the grid direction between
 * two cells. It can then replay an animation from its first frame, choosing the reverse clip for
 * the two upper directions.
 */
using UnityEngine;

public class FourDirections : MonoBehaviour
{
    public GameObject TopLeft, TopRight, BottomLeft, BottomRight;
    public string AnimationNameForward, AnimationNameReverse;
    public void Shoot(Vector2Int from, Vector2Int to)
    {
        Vector2Int direction = Queries.GetDirection(from, to);
        
        // All four are hidden first so that only the matching one, if any, stays visible. A
        // direction that matches no constant leaves all four hidden.
        TopLeft.SetActive(false);
        BottomLeft.SetActive(false);
        TopRight.SetActive(false);
        BottomRight.SetActive(false);

        if (direction == Queries.TopLeft_orTOP)
        {
            TopLeft.SetActive(true);
        }
        if (direction == Queries.BottomLeft_orLEFT)
        {
            BottomLeft.SetActive(true);
        }
        if (direction == Queries.TopRight_orRIGHT)
        {
            TopRight.SetActive(true);
        }
        if (direction == Queries.BottomRight_orBOTTOM)
        {
            BottomRight.SetActive(true);
        }

        if (!string.IsNullOrEmpty(AnimationNameForward) && !string.IsNullOrEmpty(AnimationNameReverse))
        {
            Animator animator = GetComponentInChildren<Animator>();
            // The reverse clip plays for the two upper directions. Normalized time 0 on layer 0
            // restarts the clip from its beginning even if it is already playing.
            if (TopLeft.activeSelf || TopRight.activeSelf)
            {
                animator.Play(AnimationNameReverse, 0, 0f);
            }
            else
            {
                animator.Play(AnimationNameForward, 0, 0f);
            }
        }
    }
}
