/*
 * Drives one quest point on the world map: whether it shows, whether it is gray, and what hover
 * and click do. ResetVisibility reads the quest progress and hides the point. RevealSelf shows it,
 * and a completed quest also reveals and colors the points connected to it. Grayscale is set
 * through per-image copies of the materials, made once. Hover and click look the quest up by id in
 * the profile's quest database and send its texts or its index to UIElderScreen.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One quest point on the elder's world map. A point is revealed once its quest has been taken at
/// least once, or when a connected quest has been completed; it stays grayscale until unlocked.
/// </summary>
public class UIWorldMapPosition : MonoBehaviour
{
    public AssetId QuestUniqueId;
    /// <summary>
    /// Points revealed and colored when this point's quest has been completed at least once.
    /// </summary>
    public UIWorldMapPosition[] ConnectedPositions = new UIWorldMapPosition[0];

    public GameObject VisualsRoot;
    public GameObject HoverHighlight;
    public Image[] GrayscaleImages = new Image[0];

    [Header("Debug")]
    public bool IsRevealed;
    public PlayerProfile.QuestProgressData MyQuestProgress;

    private List<Material> AllGrayscaleMaterials = new List<Material>();
    /// <summary>
    /// Guards the material copies so they are made only once, whether Awake or an earlier
    /// SetGrayscaleFactor call comes first.
    /// </summary>
    private bool HasInit;

    private void Awake()
    {
        InitializeAllGrayscaleMaterials();
    }

    void InitializeAllGrayscaleMaterials()
    {
        if (HasInit)
            return;

        HasInit = true;
        AllGrayscaleMaterials.Clear();

        for (int i = 0; i < GrayscaleImages.Length; i++)
        {
            // Each image gets its own copy, so changing the effect amount on one point does not
            // change other images that share the material.
            Material mat = Instantiate(GrayscaleImages[i].material);
            mat.name = GrayscaleImages[i].name;
            GrayscaleImages[i].material = mat;

            AllGrayscaleMaterials.Add(mat);
        }
    }

    void SetGrayscaleFactor(float grayscaleFactor)
    {
        InitializeAllGrayscaleMaterials();
        for (int i = 0; i < AllGrayscaleMaterials.Count; i++)
            AllGrayscaleMaterials[i].SetFloat("_EffectAmount", grayscaleFactor);
    }

    /// <summary>
    /// Hides and grays the point, and re-reads its progress from the active profile.
    /// </summary>
    public void ResetVisibility()
    {
        MyQuestProgress = SingletonMonoBehaviour<PlayerProfile>.Instance.FindQuestProgressData(QuestUniqueId);
        IsRevealed = false;
        SetGrayscaleFactor(1f);

        if (VisualsRoot != null)
            VisualsRoot.SetActive(false);
        if (HoverHighlight != null)
            HoverHighlight.SetActive(false);
    }

    public bool ShouldRevealThisPosition()
    {
        // True once the profile holds any progress record for this quest.
        return MyQuestProgress != null;
    }

    public void RemoveGrayscale()
    {
        SetGrayscaleFactor(0f);
    }

    public void RevealSelf()
    {
        // A second call does nothing, so the scale-in tween plays only once per reset.
        if (IsRevealed)
            return;

        IsRevealed = true;
        if (VisualsRoot != null)
        {
            VisualsRoot.SetActive(true);
            // Pops in from 1.3 times its size down to normal over 0.2 seconds.
            VisualsRoot.transform.DOScale(1f, 0.2f).From(1.3f).SetEase(Ease.OutCirc);
        }
    }

    /// <summary>
    /// A completed quest unlocks the quests connected to it.
    /// </summary>
    public void RevealSelfAndConnectedPositions()
    {
        RevealSelf();

        // Without a completed attempt only this point is shown; this point's own grayscale is left
        // as it is.
        if (MyQuestProgress == null || MyQuestProgress.CompletedAttempts <= 0)
            return;

        for (int i = 0; i < ConnectedPositions.Length; i++)
        {
            // Connected points are revealed but do not in turn reveal their own connections.
            ConnectedPositions[i].RemoveGrayscale();
            ConnectedPositions[i].RevealSelf();
        }
    }

    /// <summary>
    /// Returns -1 when the quest is not in the active quest database.
    /// </summary>
    int FindQuestIndexInDatabase()
    {
        QuestDatabase.LevelData[] quests = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder;
        for (int i = 0; i < quests.Length; i++)
        {
            // Compares the raw ids and returns the first match.
            if (quests[i].UniqueId.Id == QuestUniqueId.Id)
                return i;
        }

        return -1;
    }

    public void OnPointerEnter()
    {
        // The highlight shows even over a hidden point; the sound and the quick info need the
        // point revealed and its quest present in the database.
        if (HoverHighlight != null)
            HoverHighlight.SetActive(true);

        int index = FindQuestIndexInDatabase();
        if (!IsRevealed || index < 0)
            return;

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);

        (TextData, TextData, TextData[]) localizationKeys = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder[index].FetchLocalizationData();
        SingletonMonoBehaviour<UIElderScreen>.Instance.QuickInfoDisplayer_Title.UpdateTextAndApply(localizationKeys.Item1);
        SingletonMonoBehaviour<UIElderScreen>.Instance.QuickInfoDisplayer_Info.UpdateTextAndApply(localizationKeys.Item2);
    }

    public void OnPointerExit()
    {
        if (HoverHighlight != null)
            HoverHighlight.SetActive(false);

        // Both quick-info lines are cleared on exit, including any override or appended text.
        SingletonMonoBehaviour<UIElderScreen>.Instance.QuickInfoDisplayer_Title.Clear();
        SingletonMonoBehaviour<UIElderScreen>.Instance.QuickInfoDisplayer_Info.Clear();
    }

    public void OnPointerClick()
    {
        int index = FindQuestIndexInDatabase();
        if (!IsRevealed || index < 0)
        {
            // A hidden point, or a quest missing from the database, plays the error sound instead
            // of opening the quest info.
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
            return;
        }

        SingletonMonoBehaviour<UIElderScreen>.Instance.Show_QuestInfoByDatabaseIndex(index);
    }
}
