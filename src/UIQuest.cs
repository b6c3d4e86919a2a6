using Assets.SimpleLocalization.Scripts;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Opened from main menu select worlds and there select quests
/// Or opened from steamlobby select quests
/// </summary>
public class UIQuest : UISelectable
{
    public LocalizeTextTMP Title;

    public void OnConfirmSelected()
    {
    }

    public void SetupTitle(QuestDatabase.LevelData level)
    {
        var localization = level.FetchLocalizationData();
        // Item1 of the localization data is used as the title key.
        Title.UpdateTextAndApply(localization.Item1);
        Title.gameObject.SetActive(true);
    }
}
