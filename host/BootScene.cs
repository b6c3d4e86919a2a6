// The start's part of the engine: builds what the boot scene and the "SteamPlatform" scene hold, with
// their inspector values, as Unity would load them. Scenes other than these two have no written content.
using System.Collections.Generic;
using D_I_V_I_N_E;
using KawaseBlur;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Builds the boot scene's objects in code and fills their inspector fields before any of them
/// wakes. Build creates each top-level object inactive through Inactive, which records it in a
/// list. It then adds and fills the components and references, and only at the end activates the
/// objects in list order, so each Awake already sees its fields set. Build also registers a builder
/// for the "SteamPlatform" scene that puts the Steam components on a new object and activates it.
/// </summary>
public static class BootScene
{
    public static GameBoot Build(GameBoot.GameBootOptions option, int testQuestIndex = 0, IntroManager.DisplayType introType = IntroManager.DisplayType.Intro)
    {
        // The builder ignores the scene it is given and creates a new SteamPlatform object,
        // activated at once, on every call.
        EngineLoop.SceneBuilders["SteamPlatform"] = scene => Activate(SteamPlatform());

        // Every top-level object goes into this list through Inactive; the loop at the end
        // activates them in the order they were added, GameBoot first.
        var objects = new List<GameObject>();
        // One 2D renderer asset holding a plain feature and a Kawase blur feature; the normal and
        // the low pipeline references on GameBoot both point at this same instance.
        var renderData = ScriptableObject.CreateInstance<Renderer2DData>();
        renderData.rendererFeatures.Add(ScriptableObject.CreateInstance<ScriptableRendererFeature>());
        renderData.rendererFeatures.Add(ScriptableObject.CreateInstance<KawaseBlurEffect>());

        var boot = Inactive("GameBoot", objects).AddComponent<GameBoot>();
        boot.RenderPipelineDataRef = renderData;
        boot.RenderPipelineDataLowRef = renderData;
        boot.GameBootOption = option;
        boot.TestQuestIndexInDatabase = testQuestIndex;
        boot.IntroDisplayType = introType;

        Inactive("SceneLoader", objects).AddComponent<SceneLoader>();
        Inactive("GameSettings", objects).AddComponent<GameSettings>();
        Inactive("VisualEffectsManagement", objects).AddComponent<VisualEffectsManagement>();

        Localization(Inactive("LocalizationController", objects));

        var profile = Inactive("PlayerProfile", objects).AddComponent<PlayerProfile>();
        profile.QuestDatabase_FullGame = GameData.Quests();
        profile.QuestDatabase_Demo = profile.QuestDatabase_FullGame;
        profile.StartingHeroesForNewProfile = GameData.StartingHeroes();
        // The prefab library gets the same starting-heroes list the profile holds, and the demo
        // quest database is the full game's database.
        GameData.Library(Inactive("PrefabLibrary", objects).AddComponent<PrefabLibrary>(), profile.StartingHeroesForNewProfile);

        var loading = Inactive("LoadingManager", objects).AddComponent<LoadingManager>();
        var fade = new GameObject("FadeScreen", typeof(RectTransform));
        fade.transform.SetParent(loading.transform);
        loading.FadeScreen = fade.AddComponent<RawImage>();

        var pads = Inactive("GamepadManager", objects);
        // One GenericGamepadInput per joystick player, all on the same object, with 1-based player
        // indices: slot 0 gets player 1, slot 1 gets player 2.
        var padInputs = new GamepadInput[GamepadInput.MaxJoystickPlayers];
        for (int i = 0; i < padInputs.Length; i++)
        {
            padInputs[i] = pads.AddComponent<GenericGamepadInput>();
            padInputs[i].GamepadPlayerIndex = (uint)(i + 1);
        }
        pads.AddComponent<GamepadManager>().AvailableGamepads = padInputs;

        var chat = Inactive("UISteamChat", objects).AddComponent<UISteamChat>();
        chat.Root = new GameObject("Root", typeof(RectTransform));
        chat.Root.transform.SetParent(chat.transform);
        chat.MessagesRoot = new GameObject("Messages", typeof(RectTransform)).GetComponent<RectTransform>();
        chat.MessagesRoot.SetParent(chat.Root.transform);
        // Three TextMeshPro lines named Message0 to Message2 go under the messages root, and the
        // input field goes beside them under Root.
        for (int i = 0; i < 3; i++)
        {
            var line = new GameObject("Message" + i, typeof(RectTransform));
            line.transform.SetParent(chat.MessagesRoot);
            line.AddComponent<TextMeshProUGUI>();
        }
        var input = new GameObject("InputField", typeof(RectTransform));
        input.transform.SetParent(chat.Root.transform);
        chat.InputField = input.AddComponent<TMP_InputField>();

        // Activating in list order runs each object's Awake here, after every field above has been
        // set.
        foreach (var go in objects)
            go.SetActive(true);
        return boot;
    }

    /// <summary>The boot scene's LocalizationController: a font asset per language, named after it, and the global words.</summary>
    public static LocalizationController Localization(GameObject go)
    {
        var localization = go.AddComponent<LocalizationController>();
        // One LanguageData per SupportedLanguages value, in the order Enum.GetValues returns them;
        // each gets a new font asset named after the language, used for the primary, secondary and
        // header slots alike.
        var languages = (SupportedLanguages[])System.Enum.GetValues(typeof(SupportedLanguages));
        localization.SupportedLanguagesSpecs = new LanguageData[languages.Length];
        for (int i = 0; i < languages.Length; i++)
        {
            var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = languages[i].ToString();
            localization.SupportedLanguagesSpecs[i] = new LanguageData { language = languages[i], Primary = font, Secondary = font, Header = font };
        }
        // The global words are given as localization keys, not as ready text.
        localization.GLW_Back = new TextData("Global.Back");
        localization.GLW_Apply = new TextData("Global.Apply");
        return localization;
    }

    /// <summary>
    /// Built inactive; the builder registered in Build activates it, and that wakes its Steam
    /// components.
    /// </summary>
    private static GameObject SteamPlatform()
    {
        var go = new GameObject("SteamPlatform");
        go.SetActive(false);
        go.AddComponent<SteamManager>();
        go.AddComponent<SteamLobby>();
        go.AddComponent<SteamP2P>();
        go.AddComponent<SteamUserManagement>();
        go.AddComponent<SteamAchievements>();
        return go;
    }

    private static void Activate(GameObject go)
    {
        go.SetActive(true);
    }

    /// <summary>
    /// Creates the object inactive and records it, so that Build activates it later together with
    /// the others.
    /// </summary>
    private static GameObject Inactive(string name, List<GameObject> objects)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        objects.Add(go);
        return go;
    }
}
