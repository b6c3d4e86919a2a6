/*
 * Keeps this object's world position equal to a target's, copying it every frame while a target is
 * set; rotation and scale are never copied.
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
using PathologicalGames;




public class TransformFollower : MonoBehaviour 
{
    //fields
    public Transform TargetToFollow;
    
    void Update()
    {
        // Unity's object check skips a target that is unset or destroyed, so the object stays at
        // the last copied position.
        if(TargetToFollow)
        {
            transform.position = TargetToFollow.position;
        }
    }

    public void SetTarget(Transform target)
    {
        TargetToFollow = target;
        // Snaps at once so there is no one-frame lag before Update runs; the target must not be
        // null here.
        transform.position = TargetToFollow.position;
    }
}
