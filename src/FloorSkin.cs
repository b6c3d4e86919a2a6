/*
 * Shows one randomly chosen 1x1 floor variation by activating its object.
 */
using UnityEngine;

public class FloorSkin : MonoBehaviour
{
    public GameObject[] Variations_1x1;
    public void DecideVariationFromPoint(Vector2Int mapPoint)
    {
        int randomIndex = RNG.Next(0, Variations_1x1.Length);
        Variations_1x1[randomIndex].SetActive(true);
    }
}
