/*
 * Shows or hides the Root object from the keyboard: F3 activates it and F4 deactivates it.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Assertions;
using UnityEngine.Events;
using System;
using EPOOutline;
using NaughtyAttributes;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

using UnityEngine.Rendering;

public class UI3D : MonoBehaviour 
{
    //fields
    public GameObject Root;
    public Transform CameraZoomTransform;
    public float DistanceToTarget;
    
    // Start is called before the first frame update
    void Start()
    {
    }
    // Update is called once per frame 
    void Update()
    {
        // GetKeyDown is true only on the frame the key goes down; if F3 and F4 go down in the same
        // frame, F3 wins and Root is shown.
        if(Input.GetKeyDown(KeyCode.F3))
        {
            Root.SetActive(true);
        }
        else if(Input.GetKeyDown(KeyCode.F4))
        {
            Root.SetActive(false);
        }
    }
}
