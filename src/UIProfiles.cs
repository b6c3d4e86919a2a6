/*
 * Runs the profile slot screen. Show rebuilds each slot by loading its saved profile to read
 * progress, and slots that fail to load are shown as empty and reported once. Playing a slot
 * either loads it and goes to the camp, or creates and saves a new profile and starts the intro.
 * Deletion goes through a confirmation box and stores the slot in SlotToDelete in between.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Assets.SimpleLocalization.Scripts;

public class UIProfiles : SingletonMonoBehaviour<UIProfiles>
{
    public GameObject RootScreen;
    public GameObject ProfilesLayout;
    public GameObject CloseButton_X;
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    
    private int SlotToDelete;

    protected override void Awake()
    {
        base.Awake();
        // Records the screen's starting state once, and Show restores it before each fade in.
        RootScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(RootScreen, CachedStoredObjects);
    }

    public bool IsVisibleAndInteractive()
    {
        // The screen counts as interactive only when it is active and no fade is running.
        return RootScreen.activeSelf && RootScreen.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade() == false;
    }

    public bool IsVisible()
    {
        return RootScreen.activeSelf;
    }

    public void Show()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        RootScreen.gameObject.SetActive(true);
        RefreshProfiles();
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            // The close button is hidden on gamepad and shown otherwise.
            CloseButton_X.SetActive(false);
        } else
        {
            CloseButton_X.SetActive(true);
        }

        RootScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(RootScreen, CachedStoredObjects);
        RootScreen.GetComponent<UIScreenFader>().FadeIn(true);
    }

    public void Hide(bool withSound = true)
    {
        if(withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        RootScreen.GetComponent<UIScreenFader>().FadeOut(true);
    }

    public void OnPlayProfile(int index)
    {
        // If the slot exists but fails to load, the else branch creates and saves a new profile in
        // that same slot.
        if (PlayerProfile.DoesProfileExist(index) && TryLoadProfile(index))
        {
            Debug.Log("existing profile found");
            SingletonMonoBehaviour<SceneLoader>.Instance.LoadHeroCampFromMenu();
        } else
        {
            SingletonMonoBehaviour<PlayerProfile>.Instance.NewProfile(index);
            SingletonMonoBehaviour<PlayerProfile>.Instance.SaveImmediately();

            IntroManager.DisplayMode = IntroManager.DisplayType.Intro;
            SingletonMonoBehaviour<SceneLoader>.Instance.LoadIntroFromMenu();
        }
    }

    private bool TryLoadProfile(int index)
    {
        try
        {
            // Any exception from loading counts as a failure; the exception itself is discarded.
            SingletonMonoBehaviour<PlayerProfile>.Instance.LoadAndActivate(index);
            return true;
        } catch(System.Exception)
        {
            return false;
        }
    }

    public void OnDeleteProfile(int index)
    {
        // The slot is stored because the confirmation callback takes no arguments.
        SlotToDelete = index;
        SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Show(LocalizationManager.Localize("Menu.AreYouSureDeleteProfile"), OnConfirmDelete);
    }

    private void OnConfirmDelete()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        // Existence is checked again at confirm time, so a missing slot does nothing.
        if (PlayerProfile.DoesProfileExist(SlotToDelete))
        {
            PlayerProfile.DeleteProfile(SlotToDelete);
            RefreshProfiles();
        }
    }

    void RefreshProfiles()
    {
        // Only the last corrupt slot index is kept. It decides only whether the single warning
        // appears.
        int? corruptProfileLoaded = null;

        for (int i = 0; i < ProfilesLayout.transform.childCount; i++)
        {
            // Each slot child has its "new profile" view at child 1 and its filled view at child
            // 2.
            var newProfileRootObject = ProfilesLayout.transform.GetChild(i).GetChild(1).gameObject;
            var profileRootObject = ProfilesLayout.transform.GetChild(i).GetChild(2).gameObject;

            newProfileRootObject.SetActive(false);
            profileRootObject.SetActive(false);

            if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
            {
                // On gamepad, child 2 of the filled view is hidden.
                profileRootObject.transform.GetChild(2).gameObject.SetActive(false);
            }

            if (PlayerProfile.DoesProfileExist(i))
            {
                profileRootObject.SetActive(true);

                try
                {
                    // Every existing slot is loaded in turn, and the progress below is read from
                    // ActiveProfile right after loading slot i.
                    SingletonMonoBehaviour<PlayerProfile>.Instance.LoadAndActivate(i);
                } catch(System.Exception)
                {
                    // This profile is corrupt!!
                    newProfileRootObject.SetActive(true);
                    // A slot that fails to load is shown as a new, empty slot.
                    profileRootObject.SetActive(false);
                    corruptProfileLoaded = i;
                    continue;
                }

                // Slots are shown one-based, so slot index 0 is labelled 1.
                var slotText = new TextData("Menu.Slot", FontType.Primary, i+1);
                profileRootObject.transform.GetChild(0).GetComponent<LocalizeTextTMP>().UpdateTextAndApply(slotText);

                var percentageText = profileRootObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>();

                int questAmount = 0;
                for(int j = 0; j < SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.QuestProgressList.Count; j++)
                {
                    if(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.QuestProgressList[j].CompletedAttempts > 0)
                    {
                        questAmount++;
                    }
                }
                // Counts the quests completed at least once, divides by 29 and truncates. For
                // example, 10 quests give 10/29×100 ≈ 34.48, shown as 34%.
                int completionPercentage = (int)(questAmount / 29f * 100);

                percentageText.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
                // The rich-text size tag enlarges the percentage; the leading line breaks push it
                // down.
                percentageText.text = $"\n\n<size=220%>{completionPercentage}%</size>";

                // The "continue" line is added only for mouse play.
                if(SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion()==false)
                {
                    var continueText = LocalizationManager.Localize("Menu.Continue");
                    percentageText.text += $"\n\n\n\n<size=125%>{continueText}</size>";
                }
            } else
            {
                newProfileRootObject.SetActive(true);
            }
        }

        if (corruptProfileLoaded.HasValue)
        {
            // The warning is shown once, after all slots are rebuilt, however many slots were
            // corrupt.
            SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Show(LocalizationManager.Localize("Menu.CorruptSaveDetected"));
        }
    }
}
