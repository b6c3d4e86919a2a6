/*
 * A help panel that is shown and hidden by fading RootScreen through UIScreenFader. Before each
 * fade-in, Show restores the object state captured in Awake.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UICreatorHelpScreen : SingletonMonoBehaviour<UICreatorHelpScreen>
{
    public GameObject RootScreen;

    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new();
    
    protected override void Awake()
    {
        base.Awake();
        RootScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(RootScreen, CachedStoredObjects);
    }

    public bool IsVisibleAndInteractive()
    {
        // False during a fade-in or fade-out, even though RootScreen is active.
        return RootScreen.activeSelf == true && RootScreen.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade() == false;
    }

    public bool IsVisible()
    {
        return RootScreen.activeSelf;
    }

    public void OnLinkButtonPressed()
    {
        Debug.Log("Open link");
    }
    
    public void Show(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        RootScreen.gameObject.SetActive(true);
        RootScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(RootScreen, CachedStoredObjects);
        RootScreen.GetComponent<UIScreenFader>().FadeIn(true);
    }

    public void Hide(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        // Only starts the fade-out; RootScreen is not deactivated here.
        RootScreen.GetComponent<UIScreenFader>().FadeOut(true);
    }
}
