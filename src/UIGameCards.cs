/*
 * Singleton MonoBehaviour that declares no members of its own.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class UIGameCards : SingletonMonoBehaviour<UIGameCards>
{
}
