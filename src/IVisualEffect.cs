/*
 * Base for pooled visual effects. Subclasses implement Play, and Stop invokes OnCompleted with the
 * affected object before handing the GameObject back to the effects manager for recycling. While
 * BindTo is set, LateUpdate moves the effect to BindTo's position each frame.
 */
using System;
using UnityEngine;

public abstract class IVisualEffect : MonoBehaviour
{
    [NonSerialized]
    public GameObject ActionGameObjectAffected;
    public Action<IVisualEffect, GameObject> OnCompleted;

    public int PrefabGroupIndex { get; set; }

    [NonSerialized]
    public GameObject BindTo;

    public abstract void Play();

    public virtual bool IsPlaying()
    {
        return false;
    }

    public virtual void ManualAfterPlay()
    {
    }

    public virtual void Stop()
    {
        if (OnCompleted != null)
        {
            OnCompleted(this, ActionGameObjectAffected);
        }

        VisualEffectsManagement.Instance.Recycle(gameObject);
    }

    public virtual void FadeAndStop() { }

    public virtual void BindToObject(GameObject o)
    {
        BindTo = o;
    }

    void LateUpdate()
    {
        if (BindTo != null)
        {
            transform.position = BindTo.transform.position;
        }
    }
}
