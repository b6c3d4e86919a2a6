// The start's stand-in for the boot scene's asset references: the starting hero prefabs, the prefab
// library's heroes and items, and the quest database, built in code as the inspector would hand them over.
// The quest's level bytes ship in src/Resources/Levels.
using UnityEngine;

/// <summary>
/// Builds in code the prefabs and quest database that the boot scene needs. Library takes the hero
/// array as an argument rather than building its own, so passing it what StartingHeroes returned
/// makes the library list those same hero objects.
/// </summary>
public static class GameData
{
    public const string TestQuestLevel = "Levels/TestQuest";
    public static readonly AssetId HealthRuneId = new AssetId(2);

    public static GameObject[] StartingHeroes()
    {
        return new[]
        {
            Hero("Barbarian", PrefabLibrary.BarbarianId),
            Hero("Dwarf", PrefabLibrary.DwarfId),
            Hero("Wizard", PrefabLibrary.WizardId),
        };
    }

    /// <summary>
    /// Replaces all four of the library's prefab lists. Each item kind gets exactly one prefab. The
    /// rune's id, HealthRuneId, is kept here rather than in PrefabLibrary.
    /// </summary>
    public static void Library(PrefabLibrary library, GameObject[] heroes)
    {
        library.AllAvailablePlayerCharacters = heroes;
        library.Potions = new[] { Item("HealingPotion", PrefabLibrary.HealingPotionId, typeof(HealingPotionPower), typeof(Healing)) };
        library.Equipment = new[] { Item("BodyDamageEquipment", PrefabLibrary.BodyDamageEquipmentId, typeof(Equipment)) };
        library.Runes = new[] { Item("HealthRune", HealthRuneId, typeof(Rune_HealthPower)) };
    }

    public static QuestDatabase Quests()
    {
        var database = ScriptableObject.CreateInstance<QuestDatabase>();
        var quest = new QuestDatabase.LevelData();
        quest.Name = "TestQuest";
        quest.LocalizationKeyword = "TestQuest";
        // Resources.Load gives null if no TextAsset is found at TestQuestLevel.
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

    /// <summary>
    /// Every item gets a GlobalAssetId set to id, then one added component for each listed type, in
    /// the order given.
    /// </summary>
    private static GameObject Item(string name, AssetId id, params System.Type[] components)
    {
        var item = EngineLoop.CreatePrefab(name, typeof(GlobalAssetId));
        item.GetComponent<GlobalAssetId>().Id = id;
        foreach (var component in components)
            item.AddComponent(component);
        return item;
    }
}
