/*
 * Generic base that exposes the most recently awakened instance of each subclass through a static
 * Instance, and clears it when an instance is destroyed. Subclasses that override Awake or
 * OnDestroy must call base.
 */
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    /// <summary>
    /// Each closed type T has its own static field, so every subclass gets its own Instance.
    /// </summary>
    private static T _instance;
    public static T Instance
    {
        get { return _instance; }
        set { _instance = value; }
    }

    protected virtual void Awake()
    {
        Instance = (T)this;
    }

    protected virtual void OnDestroy()
    {
        // Sets Instance to null whichever object is being destroyed.
        Instance = null;
    }
}
