/*
 * Polls game state on a fixed timer and unlocks achievements when their conditions hold. Update
 * counts elapsed time and calls CheckAchievements once per CheckInterval. That method runs the
 * victory checks or the hero camp checks depending on which singletons exist, and runs the pouch
 * check on every pass. Every unlock goes through UnlockAndRegister, which records ids in
 * UnlockedAchievements so a condition that stays true across many checks reaches SteamAchievements
 * only once while the id is in the list. Two switch tables map each achievement to a small
 * per-platform number.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

public class AchievementManager : SingletonMonoBehaviour<AchievementManager>
{
    /// <summary>
    /// Seconds between checks; with the default 1.0 the conditions are tested about once per second
    /// rather than every frame.
    /// </summary>
    public float CheckInterval = 1.0f;
    [Header("Debug")]
    public float TimeSinceLastCheck;
    public List<Achievement> UnlockedAchievements = new List<Achievement>();

    private void Update()
    {
        TimeSinceLastCheck += Time.deltaTime;
        if (TimeSinceLastCheck >= CheckInterval)
        {
            // Resetting to zero rather than subtracting drops the overshoot: a frame that takes
            // the counter to 1.03 starts the next interval at 0, not 0.03.
            TimeSinceLastCheck = 0;
            CheckAchievements();
        }
    }

    private void CheckAchievements()
    {
        // The victory branch needs Game and VictoryDefeatScreen to exist and quest progress to be
        // saveable. When any of these fails, control falls to the hero camp test, so a Game that
        // cannot save progress still gets hero camp checks if a HeroCamp exists.
        if (SingletonMonoBehaviour<Game>.Instance != null 
            && SingletonMonoBehaviour<VictoryDefeatScreen>.Instance != null 
            && SingletonMonoBehaviour<Game>.Instance.CanSaveQuestProgress() == true)
        {
            // Victory achievements are tested only while the victory animation plays, and are
            // retested on every check during it, which is why unlocks are deduplicated.
            if (SingletonMonoBehaviour<VictoryDefeatScreen>.Instance.IsAnimating_Victory == true)
            {
                HandleVictoryAchievements();
            }
        }
        else if (SingletonMonoBehaviour<HeroCamp>.Instance != null)
        {
            HandleHerocampAchievements();
        }

        // This test sits outside the branch above, so it runs in any scene where a visible Pouch
        // has 10 or more replaced coins.
        if (SingletonMonoBehaviour<Pouch>.Instance != null 
            && SingletonMonoBehaviour<Pouch>.Instance.IsVisible() == true
            && SingletonMonoBehaviour<Pouch>.Instance.ReplacedCoinsCount >= 10)
        {
            UnlockAndRegister(Achievement.ClickXCoinsInPouch);
        }
    }

    /// <summary>
    /// Compares each unlocked-item count with the number of prefabs in the library; for example 12
    /// unlocked potions against 12 potion prefabs unlocks the achievement. PlayerProfile and its
    /// active profile are used without a null check.
    /// </summary>
    private void HandleHerocampAchievements()
    {
        PlayerProfile.ProfileData profile = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile;
        if (profile.UnlockedPotions.Count >= SingletonMonoBehaviour<PrefabLibrary>.Instance.Potions.Length)
        {
            UnlockAndRegister(Achievement.UnlockAllPotions);
        }
        if (profile.UnlockedEquipments.Count >= SingletonMonoBehaviour<PrefabLibrary>.Instance.Equipment.Length)
        {
            UnlockAndRegister(Achievement.UnlockAllEquipment);
        }
        if (profile.UnlockedRunes.Count >= SingletonMonoBehaviour<PrefabLibrary>.Instance.Runes.Length)
        {
            UnlockAndRegister(Achievement.UnlockAllRunes);
        }
    }

    private void HandleVictoryAchievements()
    {
        // Each flag compares the last finished quest's id with one fixed quest id; only the final
        // quest id comes from PrefabLibrary.
        bool isButcherFinish = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133964709870054667L;
        bool isTutorialFinish = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 1L;
        bool isDragonFinish = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133964709870065840L;
        bool isPrincessFinish = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133965590094005175L;
        bool isPrinceFinish = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133959276819770975L;
        bool isEndGameFinish = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == PrefabLibrary.FinalQuestId.Id;
        bool isTreasureRoom1 = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133964709869922690L;
        bool isRedMageFinish = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId.Id == 133964709870128616L;

        // This is an else-if chain, so at most one quest achievement is granted per check, and the
        // first matching flag in this order wins.
        if (isEndGameFinish == true)
        {
            UnlockAndRegister(Achievement.DefeatGulak);
        }
        else if (isButcherFinish == true)
        {
            UnlockAndRegister(Achievement.KillButcherBoss);
        }
        else if (isTutorialFinish == true)
        {
            UnlockAndRegister(Achievement.CompleteTutorial);
        }
        else if (isDragonFinish == true)
        {
            UnlockAndRegister(Achievement.KillBoneDragon);
        }
        else if (isTreasureRoom1 == true)
        {
            UnlockAndRegister(Achievement.LootTreasureRoom1);
        }
        else if (isRedMageFinish == true)
        {
            UnlockAndRegister(Achievement.KillRedMage);
        }
        else if (isPrincessFinish == true && SingletonMonoBehaviour<Game>.Instance.ReleasedHeroesFromCage.Contains(PrefabLibrary.LadyId))
        {
            // Reached only when the princess quest was the last one and the lady's id is in the
            // game's released-from-cage list; finishing the quest without that entry grants
            // nothing from this chain.
            UnlockAndRegister(Achievement.RescueLady);
        }
        else if (isPrinceFinish == true && SingletonMonoBehaviour<Game>.Instance.ReleasedHeroesFromCage.Contains(PrefabLibrary.PrinceId))
        {
            UnlockAndRegister(Achievement.RescuePrince);
        }

        // Each special item found unlocks its own achievement on the same check.
        if (SingletonMonoBehaviour<Game>.Instance.SpecialItemsCollected.Contains(ChestSpecialItems.SpecialLootId.VeziLootChest))
        {
            UnlockAndRegister(Achievement.UnlockLaboratory);
        }
        if (SingletonMonoBehaviour<Game>.Instance.SpecialItemsCollected.Contains(ChestSpecialItems.SpecialLootId.IdolTowerChest))
        {
            UnlockAndRegister(Achievement.UnlockTowerOfMirrors);
        }
        if (SingletonMonoBehaviour<Game>.Instance.SpecialItemsCollected.Contains(ChestSpecialItems.SpecialLootId.SpecialChest))
        {
            UnlockAndRegister(Achievement.UnlockTreasureRoom2);
        }

        // Item1 of the tuple is used as the completed count. With 30 quests in order and 30
        // completed the condition holds, and it keeps holding if the count ever exceeds the list
        // length.
        int QuestCount = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.QuestsInOrder.Length;
        int questsCompleted = SingletonMonoBehaviour<PlayerProfile>.Instance.GetCountsOfCompletedAndFailedQuests().Item1;
        if (QuestCount <= questsCompleted)
        {
            UnlockAndRegister(Achievement.WinAllQuests);
        }
    }

    /// <summary>
    /// This is the single path for unlocking. The list lookup makes repeated calls for the same id
    /// do nothing, so the platform call happens only on the first one.
    /// </summary>
    private void UnlockAndRegister(Achievement id)
    {
        if (UnlockedAchievements.Contains(id) == false)
        {
            UnlockedAchievements.Add(id);
            UnlockAchievement(id);
        }
    }

    private void UnlockAchievement(Achievement id)
    {
        Debug.Log("Unlock Achievement: " + id.ToString());
        // Forwards the unlock to the SteamAchievements singleton, which must exist when an
        // achievement first fires.
        SingletonMonoBehaviour<SteamAchievements>.Instance.UnlockAchievement(id);
    }

    public void ReportScore(int amount)
    {
        Debug.Log("report score: " + amount.ToString());
    }

    /// <summary>
    /// Maps each achievement to a number from 1 to 16. Any value not listed falls through to 8, the
    /// same number CompleteTutorial maps to.
    /// </summary>
    private int GetXboxAchievementId(Achievement id)
    {
        switch (id)
        {
            case Achievement.KillBoneDragon:
                return 1;
            case Achievement.UnlockAllPotions:
                return 2;
            case Achievement.UnlockAllRunes:
                return 3;
            case Achievement.UnlockAllEquipment:
                return 4;
            case Achievement.RescueLady:
                return 5;
            case Achievement.RescuePrince:
                return 6;
            case Achievement.UnlockLaboratory:
                return 7;
            case Achievement.CompleteTutorial:
                return 8;
            case Achievement.DefeatGulak:
                return 9;
            case Achievement.WinAllQuests:
                return 10;
            case Achievement.KillButcherBoss:
                return 11;
            case Achievement.ClickXCoinsInPouch:
                return 12;
            case Achievement.UnlockTowerOfMirrors:
                return 13;
            case Achievement.LootTreasureRoom1:
                return 14;
            case Achievement.UnlockTreasureRoom2:
                return 15;
            case Achievement.KillRedMage:
                return 16;
        }
        return 8;
    }

    /// <summary>
    /// Uses the same numbering as GetXboxAchievementId, case for case, including the fallback of 8.
    /// </summary>
    private int GetPSTrophyId(Achievement id)
    {
        switch (id)
        {
            case Achievement.KillBoneDragon:
                return 1;
            case Achievement.UnlockAllPotions:
                return 2;
            case Achievement.UnlockAllRunes:
                return 3;
            case Achievement.UnlockAllEquipment:
                return 4;
            case Achievement.RescueLady:
                return 5;
            case Achievement.RescuePrince:
                return 6;
            case Achievement.UnlockLaboratory:
                return 7;
            case Achievement.CompleteTutorial:
                return 8;
            case Achievement.DefeatGulak:
                return 9;
            case Achievement.WinAllQuests:
                return 10;
            case Achievement.KillButcherBoss:
                return 11;
            case Achievement.ClickXCoinsInPouch:
                return 12;
            case Achievement.UnlockTowerOfMirrors:
                return 13;
            case Achievement.LootTreasureRoom1:
                return 14;
            case Achievement.UnlockTreasureRoom2:
                return 15;
            case Achievement.KillRedMage:
                return 16;
        }
        return 8;
    }

    public void ShowAchievementUI()
    {
    }

    public void ShowScoreUI()
    {
    }
}
