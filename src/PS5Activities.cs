/*
 * Component deriving from SingletonMonoBehaviour with an AutoLoadActivity flag and three activity
 * methods taking string ids, whose bodies contain no statements.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;

public class PS5Activities : SingletonMonoBehaviour<PS5Activities>
{
    public bool AutoLoadActivity = false;

    public void StartActivity(string id)
    {
    }

    public void EndActivity(string id, string endState)
    {
    }

    public void TerminateAllActivities()
    {
    }
}
