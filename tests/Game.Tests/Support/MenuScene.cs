/*
 * Registers a builder for the menu scene and, when it runs, builds the profiles, options, global
 * menu and creator screens, the title animation, a main menu with one 3D button per ButtonID, and
 * the keyboard and gamepad menu inputs. Each object starts inactive and gets its components wired
 * by CampWiring before it is activated, so their Awake and OnEnable see filled references. Find
 * then lets a test look up a built button by its id.
 */
using Assets.SimpleLocalization.Scripts;
using GameTests.Support;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace GameTests
{
    /// <summary>
    /// The title scene ("Animations") as it loads: the title animation, the 3D menu with its buttons, the
    /// profile, creator and options screens, and the keyboard and gamepad menu inputs.
    /// </summary>
    public static class MenuScene
    {
        public static void Register()
        {
            // The scene argument is ignored, and registering again replaces the earlier builder
            // for this key.
            EngineLoop.SceneBuilders[SceneLoader.MenuScene] = scene => Build();
        }

        /// <summary>
        /// Unity defers Awake and OnEnable of components added to an inactive object until it is
        /// activated, so callers can add and fill components first.
        /// </summary>
        private static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        private static T Screen<T>(string name) where T : Component
        {
            var go = Root(name);
            var c = go.AddComponent<T>();
            CampWiring.Fill(c);
            // Each public GameObject field whose name contains "Root" gets a UIScreenFader and is
            // deactivated; only afterwards is the screen object itself activated.
            foreach (var f in typeof(T).GetFields())
                if (f.FieldType == typeof(GameObject) && f.Name.Contains("Root") && f.GetValue(c) is GameObject root)
                {
                    root.AddComponent<UIScreenFader>();
                    root.SetActive(false);
                }
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// The BoxCollider gives the button a collider for hits, and the Label child holds a
        /// TextMeshPro; the button is returned active and unparented.
        /// </summary>
        public static ButtonId Button(ButtonId.ButtonID id)
        {
            var go = new GameObject(id.ToString());
            go.AddComponent<BoxCollider>();
            var button = go.AddComponent<ButtonId>();
            button.ID = id;
            var label = new GameObject("Label");
            label.transform.SetParent(go.transform);
            label.AddComponent<TextMeshPro>();
            return button;
        }

        private static void Build()
        {
            ProfilesUi.Audio();
            ProfilesUi.MessageBox();
            ProfilesUi.CameraAndTime();
            var profiles = ProfilesUi.Profiles(3);
            // The first child of each profile slot gets a UIGamepadSelector.
            foreach (Transform slot in profiles.ProfilesLayout.transform)
                CampWiring.Add<UIGamepadSelector>(slot.GetChild(0).gameObject);
            // Every starting hero's HeroCards is set to an empty array.
            foreach (var hero in PlayerProfile.Instance.StartingHeroesForNewProfile)
                hero.GetComponent<CreatureClothes>().HeroCards = new GameObject[0];
            ProfilesUi.Options();
            Root("RichPresence").AddComponent<RichPresenceManager>().gameObject.SetActive(true);
            Screen<UIGlobalMenu>("UIGlobalMenu");
            Screen<UICreatorMaps>("UICreatorMaps");
            Screen<UICreatorNewMap>("UICreatorNewMap");

            var titleGo = Root("AnimationScene");
            var title = titleGo.AddComponent<AnimationScene>();
            title.SpineRef = CampWiring.Child(titleGo.transform, "Spine").AddComponent<SpineAnimation>();
            title.SpineRef.SpineRef = CampWiring.Child(title.SpineRef.transform, "Skeleton").AddComponent<SkeletonAnimation>();
            title.SpineRef.SpineRef.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            CampWiring.Fill(title);
            title.SpineRef.CastSpellAnimation = "cast";
            // Fill may have created these objects, so they are hidden here before the title
            // becomes active.
            title.PressStartKeyRoot.SetActive(false);
            title.Menu3DButtonsRoot.SetActive(false);
            title.ButtonWishlistNow.SetActive(false);
            title.ButtonJoinDiscord.SetActive(false);
            title.WishlistNowRoot.SetActive(false);
            title.GamesComMap = new QuestDatabase.LevelData { Name = "Demo", AssetRef = new TextAsset(new byte[] { 1, 2, 3 }), UniqueId = new AssetId(77) };

            var menuGo = Root("UIMainMenu");
            var menu = menuGo.AddComponent<UIMainMenu>();
            CampWiring.Fill(menu);
            // The menu root and the title's 3D buttons root are the same object.
            menu.MainMenuRoot = title.Menu3DButtonsRoot;
            // Adds one button for every enum value except None, placed under that shared root.
            foreach (ButtonId.ButtonID id in System.Enum.GetValues(typeof(ButtonId.ButtonID)))
                if (id != ButtonId.ButtonID.None)
                    Button(id).transform.SetParent(title.Menu3DButtonsRoot.transform);

            var inputGo = Root("MenuInput");
            CampWiring.Add<MainMenuInputKeyboardMouse>(inputGo);
            var pad = inputGo.AddComponent<MainMenuGamepadInput>();
            pad.ButtonsHelper = CampWiring.Child(inputGo.transform, "ButtonsHelper");
            CampWiring.Add(pad.ButtonsHelper, typeof(LocalizeTextTMP));

            // Activation is left until last, when every reference has been wired; title, menu and
            // input then wake in this order.
            titleGo.SetActive(true);
            menuGo.SetActive(true);
            inputGo.SetActive(true);
        }

        public static ButtonId Find(ButtonId.ButtonID id)
        {
            // FindObjectsOfType skips inactive objects, so a button under a hidden root is not
            // found; the first match is returned, or null.
            foreach (var b in Object.FindObjectsOfType<ButtonId>())
                if (b.ID == id)
                    return b;
            return null;
        }
    }
}
