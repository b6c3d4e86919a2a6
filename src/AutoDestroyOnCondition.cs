/*
 * Destroys its GameObject on the first frame that DestructionCondition returns true, and logs a
 * message each frame while it is unset.
 */
using UnityEngine;
using System;

public class AutoDestroyOnCondition : MonoBehaviour
{
    public Func<bool> DestructionCondition;

    private void Update()
    {
        if (DestructionCondition == null)
        {
            Debug.Log("Is missing condition for destruction");
            return;
        }

        if (DestructionCondition())
        {
            Destroy(gameObject);
        }
    }
}
