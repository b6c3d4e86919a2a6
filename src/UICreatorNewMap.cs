/*
 * Screen for naming a new world. Pressing Return with a non-empty name, or calling LoadNewQuest
 * directly, checks the name against PlayerProfile. If a world with that name already exists, an
 * error sound plays and the QuestExistAlready text fades in for 4 seconds. Otherwise the name is
 * stored in PlayerProfile.ActiveLevelCreatorName and the creator scene is loaded. Hide clears the
 * field.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class UICreatorNewMap : SingletonMonoBehaviour<UICreatorNewMap>
{
    public GameObject RootScreen;
    
    [Header("Debug")] 
    public float TimeToStopShowingQuestExistAlready = -1;
    public TMP_InputField NameField;
    public TMP_Text QuestExistAlready;
    
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects_Credits = new();
    
    protected override void Awake()
    {
        base.Awake();
        RootScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(RootScreen, CachedStoredObjects_Credits);
    }

    private void Update()
    {
        // Return is handled only while the screen is active, no fade is running and the field is
        // not empty.
        if (IsVisibleAndInteractive() == true)
        {
            if (string.IsNullOrEmpty(NameField.text) == false)
            {
                if (Input.GetKeyDown(KeyCode.Return) == true)
                {
                    LoadNewQuest();
                }
            }
        }
        
        float targetAlpha_showQuestExistAlready = 0;
        // This runs every frame, even while the screen is hidden.
        if (Time.time < TimeToStopShowingQuestExistAlready)
        {
            targetAlpha_showQuestExistAlready = 1;
        }
        // At 60 fps each frame closes about 11.7% of the gap to the target alpha.
        QuestExistAlready.alpha = Mathf.Lerp(QuestExistAlready.alpha, targetAlpha_showQuestExistAlready, Time.deltaTime * 7);
    }

    public bool IsVisibleAndInteractive()
    {
        return RootScreen.activeSelf == true && RootScreen.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade() == false;
    }

    public bool IsVisible()
    {
        return RootScreen.activeSelf;
    }
    
    public void Show(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        RootScreen.gameObject.SetActive(true);
        RootScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(RootScreen, CachedStoredObjects_Credits);
        RootScreen.GetComponent<UIScreenFader>().FadeIn(true);
    }

    public void Hide(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        RootScreen.GetComponent<UIScreenFader>().FadeOut(true);
        // Cleared so the next Show starts with an empty name.
        NameField.text = string.Empty;
    }

    public void LoadNewQuest()
    {
        bool questExists = PlayerProfile.DoesWorldExist(NameField.text);
        if (questExists == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);

            // Each failed attempt restarts the 4-second window.
            TimeToStopShowingQuestExistAlready = Time.time + 4f;
            return;
        }
        
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        
        PlayerProfile.ActiveLevelCreatorName = NameField.text;
        SingletonMonoBehaviour<SceneLoader>.Instance.LoadCreatorFromMenu();
    }
}
