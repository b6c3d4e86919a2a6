// The start's stand-in for the boot scene's asset references: the starting hero prefabs and the quest
// database, built in code as the inspector would hand them over. The quest's level bytes ship in
// src/Resources/Levels.
using UnityEngine;

public static class GameData
{
    public const string TestQuestLevel = "Levels/TestQuest";

    public static GameObject[] StartingHeroes()
    {
        return new[]
        {
            Hero("Barbarian", PrefabLibrary.BarbarianId),
            Hero("Dwarf", PrefabLibrary.DwarfId),
            Hero("Wizard", PrefabLibrary.WizardId),
        };
    }

    public static QuestDatabase Quests()
    {
        var database = ScriptableObject.CreateInstance<QuestDatabase>();
        var quest = new QuestDatabase.LevelData();
        quest.Name = "TestQuest";
        quest.LocalizationKeyword = "TestQuest";
        quest.AssetRef = Resources.Load<TextAsset>(TestQuestLevel);
        quest.UniqueId = new AssetId(1);
        database.QuestsInOrder = new[] { quest };
        return database;
    }

    private static GameObject Hero(string name, AssetId id)
    {
        var hero = EngineLoop.CreatePrefab(name, typeof(GlobalAssetId), typeof(CreatureClothes));
        hero.GetComponent<GlobalAssetId>().Id = id;
        return hero;
    }
}
