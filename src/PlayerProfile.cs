/*
 * Holds the active player profile in memory and reads and writes it as one .bytes file per
 * numbered slot under the user's Documents folder, in a subfolder named by AppName. The nested
 * classes form one ProfileData tree that AbstractStorage turns into bytes on save and back on
 * load. NewProfile or Load sets ActiveProfile, ActiveProfileName and ActiveProfileSlot together.
 * Gameplay code then changes ActiveProfile and calls MarkAsChanged, and the next Update writes the
 * file. After each load, ids whose prefabs PrefabLibrary cannot find are pruned. Static helpers
 * also build the Profiles, Worlds and Screenshots paths, creating folders as needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PlayerProfile : SingletonMonoBehaviour<PlayerProfile>
{
    public bool StartMetaboardUpgraded = false;
    /// <summary>
    /// The profile that every instance method below reads and changes; null until NewProfile or
    /// Load runs, and those methods dereference it without a check.
    /// </summary>
    public ProfileData ActiveProfile = null;
    /// <summary>
    /// Base name of the save file; Save writes nothing while this is null or empty, which is its
    /// state before NewProfile or Load.
    /// </summary>
    public string ActiveProfileName { get; private set; } = null;
    public int ActiveProfileSlot { get; private set; }
    /// <summary>
    /// Assigned in the inspector; the QuestDatabase property picks one of the two by boot option.
    /// </summary>
    public QuestDatabase QuestDatabase_FullGame = null;
    public QuestDatabase QuestDatabase_Demo = null;
    /// <summary>
    /// Prefabs read by NewProfile; each must carry a GlobalAssetId, and in the demo boot a
    /// CreatureClothes as well.
    /// </summary>
    public GameObject[] StartingHeroesForNewProfile = null;

    /// <summary>
    /// These are static, so their values belong to the class rather than to any PlayerProfile
    /// instance and stay set across scene loads.
    /// </summary>
    public static string ActiveLevelCreatorName = null;
    public static byte[] ActiveLevelBytes = null;
    
    public static SceneId PreviousScene = SceneId.MainMenu;

    public enum SceneId
    {
        MainMenu,
        Creator,
        Steamworld,
        HeroCamp,
        Game,
        Demo,
        Intro
    }

    public enum GameDifficultyModeID
    {
        Easy,
        Normal,
        Hard,
        Expert
    }

    /// <summary>
    /// Stored as one nested object in ProfileData.QuestModifiers; every field starts at zero in a
    /// new profile.
    /// </summary>
    public class QuestModifiersData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public int EnemyStartingHealthModifier = 0;
        [AbstractStorageField]
        public int HeroStartingHealthModifier = 0;
        [AbstractStorageField]
        public int HeroBonusAttackModifier = 0;
    }

    public class StatisticsData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public int BattlesPlayed = 0;
        [AbstractStorageField]
        public int Runs = 0;
        [AbstractStorageField]
        public int AdventureCardsDrawn = 0;
        [AbstractStorageField]
        public int Runes = 0;
        [AbstractStorageField]
        public int Equipment = 0;
        [AbstractStorageField]
        public int PartyCards = 0;
        [AbstractStorageField]
        public bool ThievesGuildTutorial = false;
    }
    
    public class SessionData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public AssetId LastQuestId = AssetId.Nill;
        [AbstractStorageField]
        public List<AssetId> TreasureCardsFound = new List<AssetId>();
    }

    [Serializable]
    public class UnlockedCharacterData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public AssetId Asset_Id;

        [AbstractStorageField]
        public string CustomName = "";

        [AbstractStorageField]
        public bool HasPlayedOnceSpawnAnimationOnUnlock = false;

        [AbstractStorageField]
        public AssetId ActiveSkin = AssetId.Nill;

        [AbstractStorageField]
        public List<AssetId> Potions = new List<AssetId>();

        [AbstractStorageField]
        public List<AssetId> Equipment = new List<AssetId>();

        [AbstractStorageField]
        public List<AssetId> HeroCards = new List<AssetId>();

        [AbstractStorageField]
        public List<AssetId> Artifacts = new List<AssetId>();

        [AbstractStorageField]
        public List<AssetId> UnlockedHeroCards = new List<AssetId>();

        [AbstractStorageField]
        public List<AssetId> Runes = new List<AssetId>();

        [AbstractStorageField]
        public int WellRestedFactor = 0;

        [AbstractStorageField]
        public bool HasDeathPenalty = false;

        public int GetHealthAdjustmentFromWellRestedFactor()
        {
            // Maps the factor to a health change: 1 gives 1, any value of 2 or more gives 3, 0
            // gives 0, and negatives pass through unchanged, so -2 gives -2.
            if (WellRestedFactor == 1)
            {
                return 1;
            }
            else if (WellRestedFactor > 1)
            {
                return 3;
            }
            else if (WellRestedFactor <= -1)
            {
                return WellRestedFactor;
            }
            return 0;
        }

        public void ClearItemsThatDontExist()
        {
            // Drops potion, equipment and rune ids whose PrefabLibrary lookup returns null;
            // HeroCards, Artifacts and UnlockedHeroCards are left as they are.
            for (int i = 0; i < Potions.Count; i++)
            {
                if (SingletonMonoBehaviour<PrefabLibrary>.Instance.FindPotion(Potions[i]) == null)
                {
                    Potions.RemoveAt(i);
                    // Steps back after RemoveAt because the next element shifts into index i; with
                    // [a, b] both missing, a goes, i becomes -1, the loop increments it to 0 and
                    // checks b.
                    i--;
                }
            }

            for (int i = 0; i < Equipment.Count; i++)
            {
                if (SingletonMonoBehaviour<PrefabLibrary>.Instance.FindEquipment(Equipment[i]) == null)
                {
                    Equipment.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < Runes.Count; i++)
            {
                if (SingletonMonoBehaviour<PrefabLibrary>.Instance.FindRune(Runes[i]) == null)
                {
                    Runes.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Root object of the save: Save hands the whole instance to AbstractStorage, and Load casts
    /// the decoded object back to this type.
    /// </summary>
    public class ProfileData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public float TotalEnemiesKilled = 0;

        /// <summary>
        /// Kept between 0 and MaxCoins when changed through ModifyCollectedCoins; direct writes to
        /// the field skip that clamp.
        /// </summary>
        [AbstractStorageField]
        public int CollectedCoins = 0;

        [AbstractStorageField]
        public int GravediggerShopCurrentUpgradeTier = 0;

        public void ClearItemsThatDontExist()
        {
            // Uses the same step-back removal as the per-hero version, applied to the profile's
            // unlocked potion, equipment and rune lists.
            for (int i = 0; i < UnlockedPotions.Count; i++)
            {
                if (SingletonMonoBehaviour<PrefabLibrary>.Instance.FindPotion(UnlockedPotions[i]) == null)
                {
                    UnlockedPotions.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < UnlockedEquipments.Count; i++)
            {
                if (SingletonMonoBehaviour<PrefabLibrary>.Instance.FindEquipment(UnlockedEquipments[i]) == null)
                {
                    UnlockedEquipments.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < UnlockedRunes.Count; i++)
            {
                if (SingletonMonoBehaviour<PrefabLibrary>.Instance.FindRune(UnlockedRunes[i]) == null)
                {
                    UnlockedRunes.RemoveAt(i);
                    i--;
                }
            }

            // In a video build, the unlocked potions are then replaced by exactly two fixed asset
            // ids, whatever the file held.
            if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
            {
                UnlockedPotions.Clear();
                UnlockedPotions.Add(new AssetId(133873383117136563));
                UnlockedPotions.Add(new AssetId(133952498068572397));
            }
        }

        /// <summary>
        /// Unlike the data fields around it, Session carries no AbstractStorageField attribute; a
        /// new ProfileData starts with an empty SessionData.
        /// </summary>
        public SessionData Session = new SessionData();

        [AbstractStorageField]
        public StatisticsData Statistics = new StatisticsData();

        [AbstractStorageField]
        public List<QuestProgressData> QuestProgressList = new List<QuestProgressData>();

        [AbstractStorageField]
        public List<AssetId> TreasureCards = new List<AssetId>();

        [AbstractStorageField]
        public List<AssetId> UnlockedPotions = new List<AssetId>();

        [AbstractStorageField]
        public List<AssetId> UnlockedEquipments = new List<AssetId>();

        [AbstractStorageField]
        public List<AssetId> UnlockedRunes = new List<AssetId>();

        [AbstractStorageField]
        public bool AlchemistShopNeverOpened = true;

        [AbstractStorageField]
        public bool TrainerShopNeverOpened = true;

        [AbstractStorageField]
        public bool BlacksmithShopNeverOpened = true;

        [AbstractStorageField]
        public bool WagonMerchantShopNeverOpened = true;

        [AbstractStorageField]
        public bool HasNeverPlayedAQuestFromElder = true;

        /// <summary>
        /// AddNewSpecialItems keeps this list free of duplicates.
        /// </summary>
        [AbstractStorageField]
        public List<ChestSpecialItems.SpecialLootId> SpecialItemsCollected = new List<ChestSpecialItems.SpecialLootId>();

        [AbstractStorageField]
        public QuestModifiersData QuestModifiers = new QuestModifiersData();

        [AbstractStorageField]
        public List<UnlockedCharacterData> UnlockedHeroes = new List<UnlockedCharacterData>();

        [AbstractStorageField]
        public AssetId LastSelectedWorldMapQuest = AssetId.Nill;

        public UnlockedCharacterData FindUnlockedHeroData(AssetId assetId)
        {
            // Linear search comparing the numeric Id inside each AssetId; returns the first match
            // or null, and the unlock methods treat null as meaning the hero is not yet unlocked.
            for (int i = 0; i < UnlockedHeroes.Count; i++)
            {
                if (UnlockedHeroes[i].Asset_Id.Id == assetId.Id)
                    return UnlockedHeroes[i];
            }

            return null;
        }

        public QuestProgressData AddNewQuestProgress(QuestDatabase.LevelData level)
        {
            // Appends a fresh record with zero attempts and does not look for an existing one;
            // calling it twice for one level leaves two entries, and FindQuestProgressData then
            // returns the earlier one.
            QuestProgressData newQuestProgress = new QuestProgressData();
            newQuestProgress.Asset_Id = level.UniqueId;
            QuestProgressList.Add(newQuestProgress);

            return newQuestProgress;
        }

        public QuestProgressData AddNewQuestProgressByUniqueId(AssetId assetId)
        {
            // Resolves the id against the database for the current boot option; an id that is not
            // there is logged and yields null, and the list is left unchanged.
            var levelData = SingletonMonoBehaviour<PlayerProfile>.Instance.FindQuestInDatabase(assetId);
            if (levelData == null)
            {
                Debug.Log("Could not find quest with UniqueId: " + assetId.Id);
                return null;
            }

            return AddNewQuestProgress(levelData);
        }
    }

    public class QuestProgressData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public int CompletedAttempts = 0;

        [AbstractStorageField]
        public int FailedAttempts = 0;

        [AbstractStorageField]
        public AssetId Asset_Id = AssetId.Nill;
    }

    public QuestDatabase.LevelData FindQuestInDatabase(AssetId assetId)
    {
        // Scans QuestsInOrder of whichever database the QuestDatabase property returns, so a
        // full-game quest id is not found while booted as the demo; the first Id match wins,
        // otherwise null.
        QuestDatabase.LevelData retValue = null;

        foreach (QuestDatabase.LevelData q in QuestDatabase.QuestsInOrder)
        {
            if (q.UniqueId.Id == assetId.Id)
            {
                retValue = q;
                break;
            }
        }

        return retValue;
    }

    public bool UnlockNewHero(AssetId heroId)
    {
        // Adds a record holding only the hero's id when none exists and returns true; an existing
        // hero leaves the list untouched, logs, and returns false.
        bool returnValue = true;
        if (ActiveProfile.FindUnlockedHeroData(heroId) == null)
        {
            UnlockedCharacterData newHeroUnlockedCharacter = new UnlockedCharacterData();
            newHeroUnlockedCharacter.Asset_Id = heroId;
            ActiveProfile.UnlockedHeroes.Add(newHeroUnlockedCharacter);
        }
        else
        {
            returnValue = false;
            Debug.Log("you tried to unlock an already unlocked hero");
        }

        return returnValue;
    }

    /// <summary>
    /// Upper bound applied by ModifyCollectedCoins.
    /// </summary>
    public readonly int MaxCoins = 105;
    public void ModifyCollectedCoins(int amount)
    {
        // Clamps the sum to 0..MaxCoins: with 100 coins, +10 stores 105; with 3 coins, -5 stores
        // 0; otherwise the amount is simply added.
        if (ActiveProfile.CollectedCoins + amount > MaxCoins)
        {
            ActiveProfile.CollectedCoins = MaxCoins;
        }
        else if (ActiveProfile.CollectedCoins + amount < 0)
        {
            ActiveProfile.CollectedCoins = 0;
        }
        else
        {
            ActiveProfile.CollectedCoins += amount;
        }
    }

    public void AddNewSpecialItems(List<ChestSpecialItems.SpecialLootId> newItems)
    {
        foreach (ChestSpecialItems.SpecialLootId item in newItems)
        {
            // Each item is checked against the list as it grows, so an item repeated inside
            // newItems is also added only once, in order of first appearance.
            if (!ActiveProfile.SpecialItemsCollected.Contains(item))
            {
                ActiveProfile.SpecialItemsCollected.Add(item);
            }
        }
    }

    public bool UnlockHeroById(AssetId id)
    {
        // Returns true only when a new record was added; it goes through the singleton Instance
        // rather than this object, so it acts on whichever PlayerProfile Instance returns.
        bool unlockedNewHero = false;
        if (SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.FindUnlockedHeroData(id) == null)
        {
            var heroUnlockedData = new PlayerProfile.UnlockedCharacterData();
            heroUnlockedData.Asset_Id = id;
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.UnlockedHeroes.Add(heroUnlockedData);
            unlockedNewHero = true;
        }

        return unlockedNewHero;
    }

    /// <summary>
    /// Returns the count of all quests that have been successfully completed at least once, and quests that have been tried and failed at least once.
    /// </summary>
    /// <returns>(int successfulQuests, int failedQuests)</returns>
    public (int, int) GetCountsOfCompletedAndFailedQuests()
    {
        int successCount = 0;
        int failedCount = 0;

        for (int i = 0; i < ActiveProfile.QuestProgressList.Count; i++)
        {
            PlayerProfile.QuestProgressData questData = ActiveProfile.QuestProgressList[i];

            // The two counts are exclusive: a quest with any completion counts as successful even
            // if it also failed, and an entry with zero of both counts toward neither; records
            // (1,3), (0,2), (0,0) give (1, 1).
            if (questData.CompletedAttempts > 0)
            {
                successCount++;
            }
            else if (questData.FailedAttempts > 0)
            {
                failedCount++;
            }
        }

        return (successCount, failedCount);
    }

    /// <summary>
    /// Returns the data class for the given quest unique id. 
    /// </summary>
    /// <param name="assetId"></param>
    /// <returns>If the id is not in the list, returns null.</returns>
    public PlayerProfile.QuestProgressData FindQuestProgressData(AssetId assetId)
    {
        PlayerProfile.QuestProgressData retValue = null;
        // Matches on the numeric Id and stops at the first hit, so when a quest has duplicate
        // records only the earliest is ever returned.
        for (int i = 0; i < ActiveProfile.QuestProgressList.Count; i++)
        {
            if (ActiveProfile.QuestProgressList[i].Asset_Id.Id == assetId.Id)
            {
                retValue = ActiveProfile.QuestProgressList[i];
                break;
            }
        }
        return retValue;
    }

    public QuestDatabase QuestDatabase
    {
        get
        {
            // Returns the demo database when GameBoot was started with the Demo option and the
            // full-game one otherwise; this choice decides what FindQuestInDatabase can find.
            if (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption == GameBoot.GameBootOptions.Demo) 
            {
                return QuestDatabase_Demo;
            }
            return QuestDatabase_FullGame;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public static string GetRootFolder()
    {
        Debug.Log("GetRootFolder");
        // Builds Documents/AppName/ and creates it if absent, so callers can write straight into
        // the returned path; the separator is always a forward slash.
        string rootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + AppName + "/";
        if (!Directory.Exists(rootFolder))
            Directory.CreateDirectory(rootFolder);
        return rootFolder;
    }

    private void Start()
    {

    }

    public void NewProfile(int slot)
    {
        // Builds the profile in memory only; nothing is written until a save, and the previous
        // ActiveProfile is replaced without being saved.
        ProfileData profile = new ProfileData();

        foreach (GameObject stardingHero in StartingHeroesForNewProfile)
        {
            UnlockedCharacterData starter = new UnlockedCharacterData();
            // Every starting hero prefab must carry GlobalAssetId, because GetComponent returns
            // null when it is absent and reading Id would then throw.
            starter.Asset_Id = stardingHero.GetComponent<GlobalAssetId>().Id;

            // Only the demo boot seeds each starter with the hero card ids from its
            // CreatureClothes; the full game leaves HeroCards empty.
            if (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption == GameBoot.GameBootOptions.Demo) 
            {
                CreatureClothes cc = stardingHero.GetComponent<CreatureClothes>();
                for (int i = 0; i < cc.HeroCards.Length; i++)
                {
                    starter.HeroCards.Add(cc.HeroCards[i].GetComponent<GlobalAssetId>().Id);
                }
            }

            profile.UnlockedHeroes.Add(starter);
        }

        Debug.Log("Unlocked heroes added: " + profile.UnlockedHeroes.Count);

        // The three active fields are set together so the next Save writes this slot's file, for
        // example Profiles/Profile3.bytes for slot 3.
        ActiveProfile = profile;
        ActiveProfileName = ProfileNameFromSlot(slot);
        ActiveProfileSlot = slot;
    }

    private object WriteFileLock = new object();

    /// <summary>
    /// Dirty flag: MarkAsChanged sets it and the next Update saves, so several changes in one frame
    /// cost one write.
    /// </summary>
    private bool IsMarkedChanged = false;
    public void MarkAsChanged()
    {
        Debug.Log(">>> Marked for Save");
        IsMarkedChanged = true;
    }

    public void SaveImmediately()
    {
        Save();
        // Clearing the flag here means a save forced through this method also cancels the write
        // Update would otherwise make.
        IsMarkedChanged = false;
    }

    private void Update()
    { 
        if (IsMarkedChanged)
        {
            SaveImmediately();
        }
    }

    private void Save()
    {   
        var profileName = ProfileNameFromSlot(ActiveProfileSlot);

        // Turns the whole ActiveProfile tree into bytes, then writes them to the path built from
        // ActiveProfileName rather than from ActiveProfileSlot.
        AbstractStorage savable = new AbstractStorage(ActiveProfile);
        savable.ConvertDataStorageObjectToBytes();

        // With no active profile name the conversion still runs, but no file is written.
        if (!string.IsNullOrEmpty(ActiveProfileName))
        {
            savable.Save(GetDirectoryForProfiles(ActiveProfileName));
        }
    }

    public void Load(int slot, byte[] loadBytes)
    {
        var profileName = ProfileNameFromSlot(slot);
        ActiveProfile = AbstractStorage.Load(loadBytes) as ProfileData;
        ActiveProfileName = profileName;
        ActiveProfileSlot = slot;

        // Pruning runs on every load, so ids that PrefabLibrary no longer finds disappear from the
        // profile and from each unlocked hero; the pruned state reaches disk on the next save.
        ActiveProfile.ClearItemsThatDontExist();
        for (int i = 0; i < ActiveProfile.UnlockedHeroes.Count; i++)
        {
            ActiveProfile.UnlockedHeroes[i].ClearItemsThatDontExist();
        }
    }

    public bool LoadAndActivate(int slot)
    {
        var profileName = ProfileNameFromSlot(slot);

        if (string.IsNullOrEmpty(profileName))
        {
            return false;
        }

        // Reads Documents/AppName/Profiles/ProfileN.bytes and activates it through Load; a missing
        // file returns false and leaves the current ActiveProfile in place.
        if (DoesProfileExist(slot))
        {
            var bytes = System.IO.File.ReadAllBytes(GetDirectoryForProfiles(profileName));
            Load(slot, bytes);
            return true;
        }

        return false;
    }

    public static string ProfileNameFromSlot(int slot)
    {
        // Slot numbers go straight into file names: slot 0 gives Profile0 and slot 12 gives
        // Profile12.
        return "Profile" + slot;
    }

    public static bool DoesProfileExist(int slot)
    {
        // Checks the file only; the call also creates the root and Profiles folders, because
        // GetDirectoryForProfiles does.
        return File.Exists(GetDirectoryForProfiles(ProfileNameFromSlot(slot)));
    }

    public static void DeleteProfile(int slot)
    {
        // File.Delete does nothing for a missing file; ActiveProfile is not touched, so deleting
        // the active slot keeps it in memory and a later save recreates the file.
        File.Delete(GetDirectoryForProfiles(ProfileNameFromSlot(slot)));
    }
    public static string AppName
    {
        get
        {
            // In the demo boot the name gains a DEMO suffix, so demo and full-game data live in
            // separate Documents folders; the null check lets the path helpers run before a
            // GameBoot exists.
            string name = Application.productName;
            if (SingletonMonoBehaviour<GameBoot>.Instance != null)
            {
                if (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption == GameBoot.GameBootOptions.Demo)
                {
                    name += " DEMO";
                }
            }
            return name;
        }
    }

    /// <summary>
    /// Despite the parameter name, this takes a profile name: slot 2 gives Profiles/Profile2.bytes.
    /// </summary>
    public static string GetDirectoryForProfiles(string sceneName)
    {
        // Creates the root and Profiles folders on every call, so callers can write to the
        // returned path without further checks.
        string rootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + AppName + "/";
        if (!Directory.Exists(rootFolder))
            Directory.CreateDirectory(rootFolder);
        string folder = rootFolder + "Profiles/";
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        return folder + sceneName + ".bytes";
    }

    public static DirectoryInfo[] GetAllWorlds()
    {
        string rootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + AppName + "/";
        if (!Directory.Exists(rootFolder))
            Directory.CreateDirectory(rootFolder);
        string folder = rootFolder + "Worlds/";
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);
      
        // Each subfolder of Worlds/ is one saved world; they come back sorted by last write time
        // in ascending order, so the world written most recently is last.
        DirectoryInfo dirInfo = new DirectoryInfo(folder);
        DirectoryInfo[] directories = dirInfo.GetDirectories();

        System.Array.Sort(directories, (x, y) => x.LastWriteTime.CompareTo(y.LastWriteTime));

        List<DirectoryInfo> result = new List<DirectoryInfo>();
        for (int i=0; i < directories.Length; i++)
        {
            result.Add(directories[i]);
        }

        return result.ToArray();
    }

    public static string GetWorldFile(string sceneName)
    {
        // Returns Worlds/<name>/world.bytes and creates each folder on the way, so even a name
        // that has never been saved gets an empty folder from this call.
        string rootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + AppName + "/";
        if (!Directory.Exists(rootFolder))
            Directory.CreateDirectory(rootFolder);
        string folder = rootFolder + "Worlds/";
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        string worldFolder = folder + sceneName + "/";
        if (!Directory.Exists(worldFolder))
            Directory.CreateDirectory(worldFolder);

        return worldFolder + "world.bytes";
    }

    public static string GetUniqueScreenshotPath() 
    {
        string rootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + AppName + "/";
        if (!Directory.Exists(rootFolder))
            Directory.CreateDirectory(rootFolder);
        string folder = rootFolder + "Screenshots/";
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        // The file name is the current DateTime.Now tick count, so screenshot names sort by
        // capture time.
        string screenshotName = string.Format("{0}.png", System.DateTime.Now.Ticks);
        return folder + screenshotName;
    }

    public static string GetDirectoryForWorldFile(string sceneName)
    {
        // Builds the same Worlds/<name>/world.bytes path as GetWorldFile, with the same folder
        // creation.
        string rootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + AppName + "/";
        if (!Directory.Exists(rootFolder))
            Directory.CreateDirectory(rootFolder);
        string folder = rootFolder + "Worlds/";
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        string worldFolder = folder + sceneName + "/";
        if (!Directory.Exists(worldFolder))
            Directory.CreateDirectory(worldFolder);

        return worldFolder + "world.bytes";
    }

    public static bool DoesWorldExist(string sceneName)
    {
        string rootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + AppName + "/";
        if (!Directory.Exists(rootFolder))
            Directory.CreateDirectory(rootFolder);
        string folder = rootFolder + "Worlds/";
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        // Here a world exists when its folder exists, not when world.bytes is inside it;
        // GetWorldFile creates such a folder, so a world counts as existing once its path has been
        // requested.
        if (Directory.Exists(folder+sceneName))
        {
            return true;
        }

        return false;
    }

    public static bool DeleteWorld(string sceneName)
    {
        string rootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + AppName + "/";
        if (!Directory.Exists(rootFolder))
            Directory.CreateDirectory(rootFolder);
        string folder = rootFolder + "Worlds/";

        string dirPath = folder + sceneName;

        // Returns false when the folder is absent; unlike the other helpers, this one does not
        // create the Worlds folder.
        if (Directory.Exists(dirPath))
        {
            string[] files = System.IO.Directory.GetFiles(dirPath);

            foreach (string file in files)
            {
                // Attributes are reset to Normal before each top-level file is deleted so
                // read-only files do not block File.Delete; the recursive Directory.Delete then
                // removes the folder and anything left in it.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            Directory.Delete(dirPath, true);

            return true;
        }

        return false;
    }
}
