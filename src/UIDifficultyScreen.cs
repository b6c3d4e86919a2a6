/*
 * A difficulty screen that fades RootScreen in and out through UIScreenFader, restoring the state
 * captured in Awake before each fade-in. Show always plays the accept sound; Hide plays it only
 * when withSound is true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class UIDifficultyScreen : SingletonMonoBehaviour<UIDifficultyScreen>
{
    public GameObject RootScreen;
    
    public GameObject ProfilesLayout;
    
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new();
    protected override void Awake()
    {
        base.Awake();

        // Captured once, before any Show uses the list.
        RootScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(RootScreen, CachedStoredObjects);
    }
    
    public void Show()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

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

    public void OnSelectDifficulty(int index)
    {
        
    }
}
