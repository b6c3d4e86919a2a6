/*
 * On Start, waits five frames, then activates this object's first child and loads the "Boot" scene
 * additively on top of the current one. This object must have at least one child, or GetChild
 * throws.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;

public class GameBootSplash : SingletonMonoBehaviour<GameBootSplash>
{
    protected override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        StartCoroutine(WaitAndLoad());
    }

    IEnumerator WaitAndLoad()
    {
        // Each null yield resumes one frame later, so the five yields delay the load by five
        // frames.
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        transform.GetChild(0).gameObject.SetActive(true);
        SceneManager.LoadScene("Boot", LoadSceneMode.Additive);
    }
}
