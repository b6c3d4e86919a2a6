/*
 * Pairs a UICard view with the TreasureCard it displays.
 */
using UnityEngine;

public class UITreasureCard : MonoBehaviour
{
    public UICard UICardRef;
    public TreasureCard TreasureCardRef { get; set; }
}
