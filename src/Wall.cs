/*
 * Links a wall tile to its WallSkin, assigned at runtime, and to its skin root.
 */
using System;
using TMPro;
using UnityEngine;

public class Wall : MonoBehaviour
{
    [NonSerialized]
    public WallSkin ActiveSkinRef;
    public Transform SkinRoot;
}
