/*
 * Runs the quest-selection screen, which has four sub-screens: world map, quest info, workshop
 * quests and quest modifiers. Each Show_ method turns one of them on and the other three off.
 * Opening a quest's info records its index in LastDisplayedQuestIndexInDatabase;
 * AcceptSelectedQuest passes that index to SetupQuestInPlayerProfileAndOverheadDisplayer, which
 * writes the quest's ids to the profile and its level bytes to the static
 * PlayerProfile.ActiveLevelBytes. Update reads that static value to drive the overhead indicator
 * and the first-quest hero hints. Show and Hide fade Root using the object states captured in
 * Awake, and they switch the blur effect and the canvas space on and off together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using Steamworks;
using DG.Tweening;
using UnityEngine.UI;

public class UIElderScreen : SingletonMonoBehaviour<UIElderScreen>
{
    /// <summary>
    /// Index into QuestDatabase.QuestsInOrder of the quest that was accepted, or -1 when none is.
    /// In a Steam lobby this is the value that gets sent.
    /// </summary>
    public int SelectedQuestIndexInDatabase = -1;

    public GameObject Root;

    [Space]
    public GameObject Screen_WorldMap;
    public GameObject Screen_QuestInfo;
    public GameObject Screen_WorkshopQuests;
    public GameObject Screen_QuestModifiers;

    [Space]
    public Transform Root_WorldMap;
    public Transform Root_Notes;
    public Transform Root_Modifiers;
    public Transform Root_GamepadPrompts;

    [Space]
    public LocalizeTextTMP QuestInfo_Title;
    public LocalizeTextTMP QuestInfo_Description;

    public LocalizeTextTMP SelectedQuestTitle;

    public Transform InstructionRoot;

    public UIWorldMapPosition FirstQuest;

    public LocalizeTextTMP QuickInfoDisplayer_Title;
    public LocalizeTextTMP QuickInfoDisplayer_Info;

    public Transform QuestModRoot;

    public GameObject OverheadIndicator;

    public GameObject DifficultyAdjustButton;

    /// <summary>
    /// Snapshot of Root's child objects, taken in Awake. PrepareToFadeIn gets it on every Show, so
    /// each fade-in starts from the same stored state.
    /// </summary>
    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    [Header("Debug")]
    public int LastDisplayedQuestIndexInDatabase;
    /// <summary>
    /// SetupQuestInPlayerProfileAndOverheadDisplayer resets this to false; nothing in this class
    /// sets it to true.
    /// </summary>
    public bool IsSteamWorld;

    /// <summary>
    /// Clip set passed to PlaySfx each time a quest is set up in the profile.
    /// </summary>
    public AudioClip[] AcceptedQuestSfx;

    protected override void Awake()
    {
        base.Awake();
        // The snapshot is taken here because Awake runs before any Show, and Show needs the stored
        // states to prepare the fade-in.
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
        // Clearing the static level bytes means no quest counts as chosen when this screen loads.
        // Update treats null as "nothing chosen" for both the indicator and the hints.
        PlayerProfile.ActiveLevelBytes = null;
    }

    private void Start()
    {
        TextData td = new TextData();

        td.Type = FontType.Primary;

        // Gamepad builds use a different text key. They also pass a sprite tag for the A/cross
        // button image as dynamic info, so the button icon is inserted into the localized
        // sentence.
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            td.TextKey = "Tutorial.Instruction.Gamepad.PickHeroesForQuest";
            td.DynamicInfo = new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)) };
        }
        else
        {
            td.TextKey = "Tutorial.Instruction.PickHeroesForQuest";
        }

        InstructionRoot.GetComponentInChildren<LocalizeTextTMP>().UpdateTextAndApply(td);
        SingletonMonoBehaviour<WizardVoice>.Instance.Play(SingletonMonoBehaviour<WizardVoice>.Instance.WhoDaresChallengeMe);
    }

    private void Update()
    {
        // The indicator shows only while no quest's level bytes are loaded, and it disappears once
        // a quest is set up.
        OverheadIndicator.SetActive(PlayerProfile.ActiveLevelBytes == null);

        // Hints run only after a quest is chosen, only for a profile that has never played an
        // Elder quest, and only while this screen is closed.
        if (PlayerProfile.ActiveLevelBytes != null
            && SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.HasNeverPlayedAQuestFromElder
            && !IsVisible())
        {
            // The text fades toward 1 while fewer than 3 heroes are selected and toward 0 at 3 or
            // more. With t = deltaTime*4 at 60 fps, t is about 0.067, so each frame closes roughly
            // 6.7% of the remaining gap.
            float visibility = SingletonMonoBehaviour<HeroCamp>.Instance.GetSelectedHeroCount() < 3 ? 1 : 0;
            TMP_Text instructionText = InstructionRoot.GetComponentInChildren<TMP_Text>();
            instructionText.alpha = Mathf.Lerp(instructionText.alpha, visibility, Time.deltaTime * 4);

            visibility = SingletonMonoBehaviour<HeroCamp>.Instance.IsHeroSelected(PrefabLibrary.BarbarianId) ? 0 : 1;
            // Children 1, 2 and 3 of InstructionRoot are the barbarian, wizard and dwarf arrows,
            // so that child order must be kept. Each arrow fades out once its hero is selected and
            // fades back in if the hero is deselected.
            SpriteRenderer barbArrow = InstructionRoot.GetChild(1).GetComponentInChildren<SpriteRenderer>();
            Color barbArrowColor = barbArrow.color;
            barbArrowColor.a = Mathf.Lerp(barbArrowColor.a, visibility, Time.deltaTime * 4);
            barbArrow.color = barbArrowColor;

            visibility = SingletonMonoBehaviour<HeroCamp>.Instance.IsHeroSelected(PrefabLibrary.WizardId) ? 0 : 1;
            SpriteRenderer wizArrow = InstructionRoot.GetChild(2).GetComponentInChildren<SpriteRenderer>();
            Color wizArrowColor = wizArrow.color;
            wizArrowColor.a = Mathf.Lerp(wizArrowColor.a, visibility, Time.deltaTime * 4);
            wizArrow.color = wizArrowColor;

            visibility = SingletonMonoBehaviour<HeroCamp>.Instance.IsHeroSelected(PrefabLibrary.DwarfId) ? 0 : 1;
            SpriteRenderer dwarfArrow = InstructionRoot.GetChild(3).GetComponentInChildren<SpriteRenderer>();
            Color dwarfArrowColor = dwarfArrow.color;
            dwarfArrowColor.a = Mathf.Lerp(dwarfArrowColor.a, visibility, Time.deltaTime * 4);
            dwarfArrow.color = dwarfArrowColor;
        }
    }

    /// <summary>
    /// Works on LastDisplayedQuestIndexInDatabase, so Show_QuestInfoByDatabaseIndex must have run
    /// first. The profile is updated and the screen hidden before anything is sent to the lobby.
    /// </summary>
    public void AcceptSelectedQuest()
    {
        SetupQuestInPlayerProfileAndOverheadDisplayer(LastDisplayedQuestIndexInDatabase);
        Hide();

        if (UISteamLobby.IsActiveSteamMultiplayer())
        {
            if (SingletonMonoBehaviour<SteamLobby>.Instance.IsLobbyOwner())
            {
                // The lobby owner publishes the quest index and a fresh seed as lobby data.
                // Random.Range with int bounds excludes the maximum, so the seed falls in 0 to
                // int.MaxValue-2. A non-owner instead sends a chat request carrying its own Steam
                // id.
                SingletonMonoBehaviour<SteamLobby>.Instance.SetLobbyData("QuestIndex", SelectedQuestIndexInDatabase.ToString());
                SingletonMonoBehaviour<SteamLobby>.Instance.SetLobbyData("Seed", Random.Range(0, int.MaxValue - 1).ToString());
            }
            else
            {
                // Please set quest
                SingletonMonoBehaviour<SteamLobby>.Instance.SendChat(
                    SteamLobbyMessageId.PlayerRequestQuest,
                    SelectedQuestIndexInDatabase.ToString(),
                    SteamUser.GetSteamID());
            }
        }
    }

    /// <summary>
    /// Resets both indices to -1, sets the profile's session and world-map quest ids to
    /// AssetId.Nill, and empties the title. PlayerProfile.ActiveLevelBytes is left as it is.
    /// </summary>
    public void Clear()
    {
        LastDisplayedQuestIndexInDatabase = -1;
        SelectedQuestIndexInDatabase = -1;
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId = AssetId.Nill;
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.LastSelectedWorldMapQuest = AssetId.Nill;

        SelectedQuestTitle.Clear();
    }

    /// <summary>
    /// questIndex indexes the QuestsInOrder array, so a value outside its bounds throws. Each call
    /// also plays AcceptedQuestSfx.
    /// </summary>
    public void SetupQuestInPlayerProfileAndOverheadDisplayer(int questIndex)
    {
        IsSteamWorld = false;
        SelectedQuestIndexInDatabase = questIndex;
        SelectedQuestTitle.UpdateTextAndApply(SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder[SelectedQuestIndexInDatabase].FetchLocalizationData().Item1);
        // Storing the bytes here is what makes Update hide the overhead indicator and allow the
        // hero hints.
        PlayerProfile.ActiveLevelBytes = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder[SelectedQuestIndexInDatabase].AssetRef.bytes;

        // The same UniqueId goes to both profile fields. LastSelectedWorldMapQuest is what
        // FindLastSelectedQuest matches against later.
        AssetId uniqueId = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder[SelectedQuestIndexInDatabase].UniqueId;
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId = uniqueId;
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.LastSelectedWorldMapQuest = uniqueId;

        // A progress entry is added only when none exists for this quest, so choosing the same
        // quest again does not duplicate it.
        if (SingletonMonoBehaviour<PlayerProfile>.Instance.FindQuestProgressData(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId) == null)
        {
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.AddNewQuestProgress(SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder[SelectedQuestIndexInDatabase]);
        }

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(AcceptedQuestSfx);
    }

    /// <summary>
    /// Shows the modifiers screen and hides the Workshop browser if that singleton exists.
    /// </summary>
    public void Show_QuestModifiersScreen()
    {
        Screen_QuestModifiers.SetActive(true);
        Screen_WorkshopQuests.SetActive(false);
        Screen_WorldMap.SetActive(false);
        Screen_QuestInfo.SetActive(false);

        if (SingletonMonoBehaviour<UISteamworksBrowser>.Instance)
        {
            SingletonMonoBehaviour<UISteamworksBrowser>.Instance.Hide();
        }

        // Both this method and the quest-info pop use the instance id as the tween id. Killing a
        // running tween first stops two scale tweens fighting over the screen; the new tween
        // scales from 1.1 down to 1 in 0.2 s.
        int hash = GetInstanceID();
        if (DOTween.IsTweening(hash))
        {
            DOTween.Kill(hash);
        }

        QuestModRoot.DOScale(1f, 0.2f).From(1.1f).SetEase(Ease.OutCirc).SetId(hash);
    }

    /// <summary>
    /// The only screen that shows the Workshop browser, which every other screen switch hides
    /// again.
    /// </summary>
    public void ShowWorkshopQuestsScreen(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        Screen_WorkshopQuests.SetActive(true);
        Screen_WorldMap.SetActive(false);
        Screen_QuestInfo.SetActive(false);
        Screen_QuestModifiers.SetActive(false);
        SingletonMonoBehaviour<UISteamworksBrowser>.Instance.Show();
    }

    public void Show_WorldMapScreen(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        Screen_WorldMap.SetActive(true);
        Screen_QuestInfo.SetActive(false);
        Screen_WorkshopQuests.SetActive(false);
        Screen_QuestModifiers.SetActive(false);
        if (SingletonMonoBehaviour<UISteamworksBrowser>.Instance)
        {
            SingletonMonoBehaviour<UISteamworksBrowser>.Instance.Hide();
        }
    }

    /// <summary>
    /// index must be valid in QuestsInOrder. The method plays the accept sound, switches to the
    /// info screen and fills in the title, the description and the notes.
    /// </summary>
    public void Show_QuestInfoByDatabaseIndex(int index)
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

        Screen_QuestInfo.SetActive(true);
        Screen_WorldMap.SetActive(false);
        Screen_WorkshopQuests.SetActive(false);
        Screen_QuestModifiers.SetActive(false);
        if (SingletonMonoBehaviour<UISteamworksBrowser>.Instance)
        {
            SingletonMonoBehaviour<UISteamworksBrowser>.Instance.Hide();
        }

        LastDisplayedQuestIndexInDatabase = index;

        // Every note slot is hidden first, so notes from a quest shown earlier that had more notes
        // do not stay visible.
        for (int j = 0; j < Root_Notes.childCount; j++)
        {
            Root_Notes.GetChild(j).gameObject.SetActive(false);
        }

        (TextData, TextData, TextData[]) localizationKeys = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder[LastDisplayedQuestIndexInDatabase].FetchLocalizationData();
        QuestInfo_Title.UpdateTextAndApply(localizationKeys.Item1);
        QuestInfo_Description.UpdateTextAndApply(localizationKeys.Item2);

        // One Root_Notes child is used per note, in order. A quest with more notes than there are
        // children makes GetChild throw.
        for (int i = 0; i < localizationKeys.Item3.Length; i++)
        {
            Root_Notes.GetChild(i).gameObject.SetActive(true);
            Root_Notes.GetChild(i).GetComponentInChildren<LocalizeTextTMP>().UpdateTextAndApply(localizationKeys.Item3[i]);
        }

        int hash = GetInstanceID();
        if (DOTween.IsTweening(hash))
        {
            DOTween.Kill(hash);
        }

        Screen_QuestInfo.transform.DOScale(1f, 0.2f).From(1.1f).SetEase(Ease.OutCirc).SetId(hash);
    }

    /// <summary>
    /// Scans the world-map children and returns the first whose QuestUniqueId.Id equals the
    /// profile's LastSelectedWorldMapQuest.Id; if none matches, it returns FirstQuest. Every child
    /// must carry a UIWorldMapPosition.
    /// </summary>
    public UIWorldMapPosition FindLastSelectedQuest()
    {
        for (int i = 0; i < Root_WorldMap.childCount; i++)
        {
            UIWorldMapPosition position = Root_WorldMap.GetChild(i).GetComponent<UIWorldMapPosition>();
            if (position.QuestUniqueId.Id == SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.LastSelectedWorldMapQuest.Id)
            {
                return position;
            }
        }

        return FirstQuest;
    }

    public int GetQuestsCount()
    {
        return SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder.Length;
    }

    /// <summary>
    /// The screen counts as interactive only when Root is active and its fader is neither fading in
    /// nor fading out.
    /// </summary>
    public bool IsVisibleAndInteractive()
    {
        return Root.activeSelf
            && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    public bool IsVisible()
    {
        return Root.activeSelf;
    }

    /// <summary>
    /// Back navigation: from quest info, modifiers or workshop it returns to the world map; from
    /// the world map it closes the screen.
    /// </summary>
    public void Show_PreviousScreen()
    {
        if (Screen_QuestInfo.activeSelf)
        {
            Show_WorldMapScreen();
        }
        else if (Screen_QuestModifiers.activeSelf)
        {
            Show_WorldMapScreen();
        }
        else if (Screen_WorkshopQuests.activeSelf)
        {
            Show_WorldMapScreen();
        }
        else
        {
            Hide();
        }
    }

    /// <summary>
    /// In a Steam lobby the difficulty button is hidden; otherwise it shows only on non-gamepad
    /// builds. The map screen is then chosen without sound, the reveal animation starts, and Root
    /// is activated, prepared from the cached states and faded in.
    /// </summary>
    public void Show(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        if (SingletonMonoBehaviour<SteamLobby>.Instance != null && SingletonMonoBehaviour<SteamLobby>.Instance.IsInLobby())
        {
            DifficultyAdjustButton.SetActive(false);
        }
        else
        {
            DifficultyAdjustButton.SetActive(!SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion());
        }

        Show_WorldMapScreen(false);
        StartCoroutine(AnimateWorldMapAfterTime());

        Root.gameObject.SetActive(true);
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn();

        // Turns on the blur and switches the canvas to camera space; Hide reverses both.
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);
        CanvasManager.SetToCameraSpace();
    }

    /// <summary>
    /// Resets every map position, waits 0.25 s when withDelay is set, then removes grayscale from
    /// each position that should be revealed. FirstQuest is revealed even if it did not qualify.
    /// Each uncovered position then reveals itself and its connected positions, pausing 0.125 s
    /// after every position with completed attempts. For example, three uncovered positions with
    /// two completed take about 0.25 + 2 × 0.125 = 0.5 s.
    /// </summary>
    public IEnumerator AnimateWorldMapAfterTime(bool withDelay = true)
    {
        for (int i = 0; i < Root_WorldMap.childCount; i++)
        {
            Root_WorldMap.GetChild(i).GetComponent<UIWorldMapPosition>().ResetVisibility();
        }

        if (withDelay)
        {
            yield return new WaitForSeconds(0.25f);
        }

        List<UIWorldMapPosition> uncovered = new List<UIWorldMapPosition>();
        for (int i = 0; i < Root_WorldMap.childCount; i++)
        {
            UIWorldMapPosition position = Root_WorldMap.GetChild(i).GetComponent<UIWorldMapPosition>();
            if (position.ShouldRevealThisPosition())
            {
                position.RemoveGrayscale();
                uncovered.Add(position);
            }
        }

        // Always reveal the first quest.
        if (!uncovered.Contains(FirstQuest))
        {
            FirstQuest.RemoveGrayscale();
            FirstQuest.RevealSelf();
        }

        // One WaitForSeconds instance is reused for every pause in the loop.
        var wait = new WaitForSeconds(0.125f);

        foreach (UIWorldMapPosition position in uncovered)
        {
            position.RevealSelfAndConnectedPositions();

            if (position.MyQuestProgress.CompletedAttempts > 0)
            {
                if (withDelay)
                {
                    yield return wait;
                }
            }
        }
    }

    /// <summary>
    /// Fades Root out, hides the Workshop browser if it exists, turns off the blur, returns the
    /// canvas to overlay space and flags the profile as changed.
    /// </summary>
    public void Hide(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        Root.GetComponent<UIScreenFader>().FadeOut();

        if (SingletonMonoBehaviour<UISteamworksBrowser>.Instance)
        {
            SingletonMonoBehaviour<UISteamworksBrowser>.Instance.Hide();
        }

        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);
        CanvasManager.SetToOverlaySpace();

        SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();
    }
}
