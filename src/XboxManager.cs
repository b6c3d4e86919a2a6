/*
 * A singleton component holding the save container names for a master container, game settings and
 * four game save slots. It also has a static array holding one byte payload per slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class XboxManager : SingletonMonoBehaviour<XboxManager>
{
    public Text DebugText;

    public void UnlockAchievement(string id)
    {
    }

    // Note: Container names have a max length of 16 characters
    private const string MasterContainerPrefix = "MasterSave";
    /// <summary>
    /// Both prefixes and every slot name are 13 characters or fewer.
    /// </summary>
    public const string GameSettingsPrefix = "GameSettings";

    /// <summary>
    /// Slot names line up by index with the four GameSaveSlotData entries, which start as null.
    /// </summary>
    public static string[] GameSaveSlot = new string[] { "GameSaveSlot0", "GameSaveSlot1", "GameSaveSlot2", "GameSaveSlot3"};

    public static XboxManager_GameSaveSlotData[] GameSaveSlotData = new XboxManager_GameSaveSlotData[4];

    public class XboxManager_GameSaveSlotData
    {
        public byte[] Bytes;
    }

    public int SaveCounter = 0;

    
}
