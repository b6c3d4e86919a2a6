/*
 * Data component giving a treasure card its Id, icon and a title string that defaults to
 * Global.None.
 */
using UnityEngine;

public class TreasureCard : MonoBehaviour
{
    public TreasureCardId Id;

    public Sprite Icon;

    public string Title = "Global.None";
}
