/*
 * Holds name, class and description text data and an icon sprite; it has no behaviour.
 */
using UnityEngine;

public class UIData : MonoBehaviour
{
    public TextData Name;
    public TextData Class;
    public TextData Description;
    public Sprite Icon;
}
