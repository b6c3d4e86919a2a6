/*
 * This asset holds the tutorial level and the ordered quest list, each entry being a LevelData
 * record. Entries build their localization keys from a keyword and a note count. Two editor
 * context-menu commands act on QuestsInOrder. The first gives time-based ids to entries that have
 * none. The second loads each quest's stored map, uses PrefabLibraryRef to resolve the prefab of
 * each map object, and writes summary strings for coins, monster health, monster damage and trap
 * damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestDatabase", menuName = "Scriptable Objects/QuestDatabase")]
public class QuestDatabase : ScriptableObject
{
    [Serializable]
    public class LevelData
    {
        public string Name;
        public bool IsRewardOnlyOnce;
        public string LocalizationKeyword;
        public int NumberOfNotes;
        public TextAsset AssetRef;
        public AssetId UniqueId;

        public string Stats_TotalMonsterHealth;
        public string Stats_TotalMonsterDamage;
        public string Stats_TotalCoins;
        public string Stats_TrapDamage;

        /// <summary>
        /// Each key is a fixed prefix followed by the keyword. For example, the keyword "Cave" with
        /// two notes gives "Quest.Note1.Cave" and "Quest.Note2.Cave".
        /// </summary>
        public (TextData Title, TextData Description, TextData[] Notes) FetchLocalizationData()
        {
            /*
            Quest.Title.[keyword]
            Quest.Description.[keyword]
            Quest.Note1.[keyword]
            Quest.Note2.[keyword]
             */
            string title = "Quest.Title." + LocalizationKeyword;
            string description = "Quest.Description." + LocalizationKeyword;
            TextData titleData = new TextData(title, FontType.Primary);
            TextData descData = new TextData(description, FontType.Primary);
            // A note count of zero gives an empty notes array. A negative count makes the array
            // allocation throw.
            TextData[] notesData = new TextData[NumberOfNotes];
            for (int note = 0; note < NumberOfNotes; note++)
            {
                int noteIndex = note + 1;
                string noteText = "Quest.Note" + noteIndex + "." + LocalizationKeyword;
                notesData[note] = new TextData(noteText, FontType.Primary);
            }

            return (titleData, descData, notesData);
        }
    }

    public LevelData TutorialMap;
    public LevelData[] QuestsInOrder;

    public PrefabLibrary PrefabLibraryRef;

    /// <summary>
    /// Only entries whose id equals AssetId.Nill get a new id, built from the current time as a UTC
    /// file time. The loop pauses one millisecond after each id it creates.
    /// </summary>
    [ContextMenu("Asset Ids")]
    public void GenerateIds()
    {
        object lock1 = new object();
        for (int i = 0; i < QuestsInOrder.Length; i++)
        {
            if (QuestsInOrder[i].UniqueId == AssetId.Nill)
            {
                lock (lock1)
                {
                    QuestsInOrder[i].UniqueId = new AssetId(System.DateTime.Now.ToFileTimeUtc());
                    System.Threading.Thread.Sleep(1);
                }
            }
        }
    }

    [ContextMenu("Generate Stats")]
    public void GenerateStats()
    {
        for (int i = 0; i < QuestsInOrder.Length; i++)
        {
            int coinsMinAmount = 0;
            int coinsMaxAmount = 0;
            int totalHealth = 0;
            int totalDamageMin = 0;
            int totalDamageMax = 0;
            int totalTrapDamageMin = 0;
            int totalDamageTrapMax = 0;

            // An entry without a map asset still has its stat strings overwritten, with zero
            // values such as "0-0".
            if (QuestsInOrder[i].AssetRef != null)
            {
                MapData.SceneData mapAsset = AbstractStorage.Load(QuestsInOrder[i].AssetRef.bytes) as MapData.SceneData;
                for (int mapAreaIndex = 0; mapAreaIndex < mapAsset.MapAreas.Length; mapAreaIndex++)
                {
                    // Areas with no prefab id array are skipped. Otherwise each object index also
                    // points into the area's PropertyGroups.
                    if (mapAsset.MapAreas[mapAreaIndex].MapObjects.PrefabId != null)
                    {
                        for (int mapObjectIndex = 0; mapObjectIndex < mapAsset.MapAreas[mapAreaIndex].MapObjects.PrefabId.Length; mapObjectIndex++)
                        {
                            GameObject foundPrefab = PrefabLibraryRef.Find(new AssetId(mapAsset.MapAreas[mapAreaIndex].MapObjects.PrefabId[mapObjectIndex]));
                            if (foundPrefab != null)
                            {
                                if (foundPrefab.GetComponent<Chest>() != null)
                                {
                                    // A chest counts toward coins unless its ChestState_Byte
                                    // property points to a nonzero byte in Database_Bytes. A chest
                                    // with no such property counts as well.
                                    bool isOpen = true;
                                    List<MapData.PropertyData> properties = mapAsset.MapAreas[mapAreaIndex].MapObjects.PropertyGroups[mapObjectIndex].Properties;
                                    for (int id = 0; id < properties.Count; id++)
                                    {
                                        if (properties[id].Id == MapData.StoredPropertyId.ChestState_Byte)
                                        {
                                            if ((mapAsset.Database_Bytes[(properties[id].Database_Index)]) != 0)
                                            {
                                                isOpen = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (isOpen)
                                    {
                                        // Each counted chest adds 2 to 3 coins, and each corpse
                                        // loot adds 0 to 1. For example, two counted chests and
                                        // one corpse loot give "4-7".
                                        coinsMinAmount += 2;
                                        coinsMaxAmount += 3;
                                    }
                                }
                                if (foundPrefab.GetComponent<CorpseLoot>() != null)
                                {
                                    coinsMinAmount += 0;
                                    coinsMaxAmount += 1;
                                }
                                SpearTrap trapFound = foundPrefab.GetComponent<SpearTrap>();
                                if (trapFound != null)
                                {
                                    // Trap damage adds up the min and max of each spear trap's
                                    // Damage component. Monster totals add each prefab's
                                    // MaxStartingHealth and the damage range of its default attack
                                    // card.
                                    totalTrapDamageMin += trapFound.GetComponent<Damage>().MinAmount;
                                    totalDamageTrapMax += trapFound.GetComponent<Damage>().MaxAmount;
                                }

                                CreatureClothes tryToFindMonster = foundPrefab.GetComponent<CreatureClothes>();
                                if (tryToFindMonster != null)
                                {
                                    totalHealth += tryToFindMonster.MaxStartingHealth;
                                    totalDamageMin += tryToFindMonster.GetMinDamageOfDefaultAttackCard();
                                    totalDamageMax += tryToFindMonster.GetMaxDamageOfDefaultAttackCard();
                                }
                            }
                        }
                    }
                }
            }
            QuestsInOrder[i].Stats_TotalCoins = string.Format("{0}-{1}", coinsMinAmount, coinsMaxAmount);
            QuestsInOrder[i].Stats_TotalMonsterHealth = string.Format("{0}", totalHealth);
            QuestsInOrder[i].Stats_TotalMonsterDamage = string.Format("{0}-{1}", totalDamageMin, totalDamageMax);
            QuestsInOrder[i].Stats_TrapDamage = string.Format("{0}-{1}", totalTrapDamageMin, totalDamageTrapMax);
        }
    }
}
