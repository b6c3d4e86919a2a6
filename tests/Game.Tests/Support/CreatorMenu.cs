// The main menu's level-editor screens, as the menu scene ("Animations") holds them: the new-map name
// prompt, the paged map list (12 UIMap slots) with its delete confirmation, and the menu keyboard input.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameTests
{
    public static class CreatorMenu
    {
        /// <summary>
        /// Creates every top-level object inactive, collects them in one list, and activates them
        /// all together at the end, once their fields are set.
        /// </summary>
        public static void Build()
        {
            var objects = new List<GameObject>();

            var audio = Inactive("Audio", objects);
            var manager = audio.AddComponent<AudioManager>();
            manager.OneOffSource = audio.AddComponent<AudioSource>();
            // AudioFiles is added bare, with no clips set.
            audio.AddComponent<AudioFiles>();
            // The menu's keyboard input is held disabled: only its counter (raised by UIMap.Edit) is used here.
            Inactive("MainMenuInput", objects).AddComponent<MainMenuInputKeyboardMouse>().enabled = false;

            var newMapGo = Inactive("UICreatorNewMap", objects);
            // Faded makes the new-map screen's root start hidden.
            var root = Faded(newMapGo, "Root");
            var newMap = newMapGo.AddComponent<UICreatorNewMap>();
            newMap.RootScreen = root;
            newMap.NameField = Board.Child(root, "Name").AddComponent<TMP_InputField>();
            newMap.QuestExistAlready = Board.Child(root, "Exists").AddComponent<TextMeshProUGUI>();

            var mapsGo = Inactive("UICreatorMaps", objects);
            var maps = mapsGo.AddComponent<UICreatorMaps>();
            maps.RootScreen = Faded(mapsGo, "Root");
            maps.NoWorldsScreen = Board.Child(maps.RootScreen, "NoWorlds");
            maps.MapsScreen = Board.Child(maps.RootScreen, "Maps");
            maps.UIMapsRoot = Board.Child(maps.MapsScreen, "Slots").transform;
            // Builds twelve slots, Map0 to Map11, each with a title text and a screenshot image.
            for (int i = 0; i < 12; i++)
            {
                var slot = Board.Child(maps.UIMapsRoot.gameObject, "Map" + i).AddComponent<UIMap>();
                slot.Title = Board.Child(slot.gameObject, "Title").AddComponent<TextMeshProUGUI>();
                slot.ScreenshotRawImageRef = Board.Child(slot.gameObject, "Screenshot").AddComponent<RawImage>();
            }
            // The page buttons are plain child objects, with no components added here.
            maps.NextPageButton = Board.Child(maps.MapsScreen, "Next");
            maps.PreviousPageButton = Board.Child(maps.MapsScreen, "Previous");
            // The delete confirmation is another hidden faded root; it sits under the maps object,
            // not under its root screen.
            maps.ConfirmDeleteRoot = Faded(mapsGo, "ConfirmDelete");
            maps.ConfirmDelete_text = Board.Child(maps.ConfirmDeleteRoot, "Text").AddComponent<TextMeshProUGUI>();

            foreach (var go in objects)
                go.SetActive(true);
        }

        /// <summary>
        /// Creates a child with a UIScreenFader and hides it, so the screen starts closed once
        /// Build activates its parent.
        /// </summary>
        private static GameObject Faded(GameObject parent, string name)
        {
            var root = Board.Child(parent, name);
            root.AddComponent<UIScreenFader>();
            root.SetActive(false);
            return root;
        }

        /// <summary>
        /// Creates the object inactive and records it for Build's activation loop.
        /// </summary>
        private static GameObject Inactive(string name, List<GameObject> objects)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            objects.Add(go);
            return go;
        }
    }
}
