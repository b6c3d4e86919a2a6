/*
 * Fades an upgrade screen in and out through the UIScreenFader on Root, using object states
 * captured in Awake before Root is deactivated. AvailableUpgrades is a list that callers can
 * remove entries from.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class UIUpgradeScreen : SingletonMonoBehaviour<UIUpgradeScreen>
{
    public GameObject Root;
    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();
    public Transform UISlotsRoot;

    List<GameObject> AvailableUpgrades = new List<GameObject>();

    const int MaxNumberOfActiveSlots = 2;

    /// <summary>
    /// The snapshot is taken while Root is still in its scene state; Root is then hidden so the
    /// screen starts closed.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
        Root.SetActive(false);
    }

    void Start()
    {
    }

    public void Show()
    {
        Root.SetActive(true);
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);
        SetupUISlots();
    }

    void SetupUISlots()
    {
    }

    public void Hide()
    {
        Root.GetComponent<UIScreenFader>().FadeOut(false);
    }

    public void RemoveUpgradeFromAvailableUpgrades(GameObject upg)
    {
        AvailableUpgrades.Remove(upg);
    }

}
