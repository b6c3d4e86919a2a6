/*
 * An empty MonoBehaviour: both Start and Update have no body.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIToggle : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
