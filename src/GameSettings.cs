/*
 * Holds the player's options as one RootData tree, with gameplay, audio, graphics and hotkey
 * groups, and keeps it in one binary file under the persistent data path. Awake loads that file,
 * or creates defaults and saves them when the file is absent. Every load path then raises a flag,
 * so the next Update starts a coroutine. That coroutine applies the saved VSync count and, once
 * the localization singleton exists, the saved language. Save writes the current tree back to the
 * same path, and GetActionKey reads the hotkey list.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering.Universal;
using UnityEngine;

/// <summary>
/// Values are 0 and 1, so a toggle can be cast to int and used as a multiplier, as AudioData does
/// to silence music or effects.
/// </summary>
public enum ToggleOption
{
    Off = 0,
    On = 1,
}

public class GameSettings : SingletonMonoBehaviour<GameSettings>
{
    [System.Serializable]
    public class HotkeyData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public HotkeyId ActionId;

        [AbstractStorageField]
        public KeyCode KeyboardKey;

        [AbstractStorageField]
        public KeyCode SecondaryKey;
    }
    
    [System.Serializable]
    public class RootData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public bool UserHasChangeLanguage = false;

        [AbstractStorageField]
        public SupportedLanguages Language;

        [AbstractStorageField]
        public GameplayData Gameplay = new GameplayData(); 

        [AbstractStorageField]
        public AudioData Audio = new AudioData();

        [AbstractStorageField]
        public GraphicsData Graphics = new GraphicsData();
        
        [AbstractStorageField]
        public List<HotkeyData> KeyboardHotkeys = new List<HotkeyData>();

        /// <summary>
        /// Not marked AbstractStorageField, so it is not persisted; the gamepad readers use
        /// Graphics.JoystickDeadZoneThreshold.
        /// </summary>
        public float JoystickDeadZoneThreshold = 0.3f;
    }

    [System.Serializable]
    public class AudioData : IAbstractStorageDataClass
    {
        /// <summary>
        /// Steps run on a 0–10 scale, and dividing by 10 gives a 0–1 volume, so the default step of
        /// 8 yields 0.8.
        /// </summary>
        [AbstractStorageField]
        public float MasterVolume => MasterVolumeStep / 10.0f;

        /// <summary>
        /// Music is scaled by the master level, its own step and the toggle cast to 0 or 1. With
        /// defaults this gives 0.8 × 0.8 × 1 = 0.64. With MusicToggle Off the result is 0 whatever
        /// the steps are.
        /// </summary>
        [AbstractStorageField]
        public float MusicVolume => MasterVolume * (MusicVolumeStep / 10.0f) * (int)MusicToggle;

        [AbstractStorageField]
        public float SoundVolume => MasterVolume * (SoundVolumeStep / 10.0f) * (int)SfxToggle;

        /// <summary>
        /// Voice and footsteps have no toggle, so only their steps and the master level can bring
        /// them to zero. Defaults give 0.8 × 1.0 = 0.8 for voice and 0.8 × 0.7 = 0.56 for
        /// footsteps.
        /// </summary>
        [AbstractStorageField]
        public float Voice => MasterVolume * (VoiceStep / 10.0f);

        [AbstractStorageField]
        public float Footsteps => MasterVolume * (FootStepsStep / 10.0f);


        [AbstractStorageField]
        public ToggleOption MusicToggle = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption SfxToggle = ToggleOption.On;

        [AbstractStorageField]
        public float MasterVolumeStep = 8;

        [AbstractStorageField]
        public float MusicVolumeStep = 8;

        [AbstractStorageField]
        public float SoundVolumeStep = 10;

        [AbstractStorageField]
        public float VoiceStep = 10;

        [AbstractStorageField]
        public float FootStepsStep = 7;
    }

    [System.Serializable]
    public class GameplayData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public GamepadMovementType MovementMode;

        [AbstractStorageField]
        public CardsVisibilityHeightMode CardsVisibilityHeight;

        [AbstractStorageField]
        public ToggleOption Rumble = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption KeepRunningInBackground = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption ShowTutorial = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption ShowWalkPathRadius = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption ConfirmWalkPath = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption CameraAutoFocus = ToggleOption.On;
    }

    [System.Serializable]
    public class GraphicsData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public int TextureQuality;

        [AbstractStorageField]
        public int MobileUIButtonSize;

        [AbstractStorageField]
        public int MobileUICameraZoom;

        [AbstractStorageField]
        public AntialiasingMode Antialiasing;

        [AbstractStorageField]
        public ToggleOption SSGI;

        [AbstractStorageField]
        public float JoystickDeadZoneThreshold = 0.3f;

        [AbstractStorageField]
        public int VSyncCount = 1;

        [AbstractStorageField]
        public ToggleOption Bloom = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption ScreenShake = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption LightningVfx = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption Chromatic = ToggleOption.On;
    }

    [HideInInspector]
    public RootData Options;
    
    public const int SwitchDefaultVSync = 1;

    /// <summary>
    /// Raised by every load entry point and by FinalizeNewLoad, and cleared in Update. Applying
    /// VSync and language is therefore deferred to the next frame instead of running inside the
    /// load call.
    /// </summary>
    bool UpdateDefaultDataOnUpdate = false;

    protected override void Awake()
    {
        base.Awake();
        Load();
    }

    /// <summary>
    /// Only raises the flag, so the VSync and language values in Options take effect on the next
    /// Update.
    /// </summary>
    public void FinalizeNewLoad()
    {
        UpdateDefaultDataOnUpdate = true;
    }

    void Update()
    {
        if(UpdateDefaultDataOnUpdate)
        {
            // Cleared before the coroutine starts, so one raised flag starts exactly one
            // coroutine.
            UpdateDefaultDataOnUpdate = false;
            StartCoroutine(LoadDefaultLanguage());
        }
    }

    public void LoadFromBytes(byte[] loadBytes)
    {
        // The as cast leaves Options null when the stored object is not a RootData.
        Options = AbstractStorage.Load(loadBytes) as RootData;
        UpdateDefaultDataOnUpdate = true;
    }

    public void Load()
    {
        // When the file is absent, a default RootData is created and written at once, so later
        // loads find a file.
        if (File.Exists(GetSaveFilePath()))
        {
            byte[] loadBytes = File.ReadAllBytes(GetSaveFilePath());
            Options = AbstractStorage.Load(loadBytes) as RootData;
        }
        else
        {
            Options = new RootData();
            Save();
        } 

        UpdateDefaultDataOnUpdate = true;
    }

    IEnumerator LoadDefaultLanguage()
    {
        // VSync is applied before the wait, so it takes effect even if the localization singleton
        // never appears.
        QualitySettings.vSyncCount = Options.Graphics.VSyncCount;

        // Polls each frame until the localization singleton exists, because SetLocalization below
        // is called on it.
        yield return new WaitUntil(() => SingletonMonoBehaviour<LocalizationController>.Instance != null);
        
        // If user has not change a language, then use system language. Happen after each reinstalls
        if (SingletonMonoBehaviour<GameSettings>.Instance.Options.UserHasChangeLanguage)
        {
            SingletonMonoBehaviour<LocalizationController>.Instance.SetLocalization(Options.Language);
        }
    }

    public void Save()
    {
        // Wraps the whole Options tree, so every group is written together into the single file.
        var root = new AbstractStorage(Options);
        root.Save(GetSaveFilePath());
    }

    public static string GetSaveFilePath()
    {
        // The fixed file name is joined to Unity's per-user writable folder, so Load and Save
        // always agree on the location.
        string filePath = "optionSettings.bin";
        filePath = Path.Combine(Application.persistentDataPath, filePath);
        return filePath;
    }

    public KeyCode GetActionKey(HotkeyId id)
    {
        // Linear scan that returns the first entry whose ActionId matches, so later duplicates are
        // never seen. An unbound action or an empty list gives KeyCode.None. Only KeyboardKey is
        // returned, never SecondaryKey.
        for (int i = 0; i < Options.KeyboardHotkeys.Count; i++)
        {
            if(id == Options.KeyboardHotkeys[i].ActionId)
            {
                return Options.KeyboardHotkeys[i].KeyboardKey;
            }
        }

        return KeyCode.None;
    }
}
