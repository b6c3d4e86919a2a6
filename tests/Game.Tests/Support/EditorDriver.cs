// Drives the level editor as a player would: mouse over board cells, left drags, keys, the prefab library
// and the inspector. Needs the Creator scene of Board.BuildCreator to be loaded.
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameTests
{
    public static class EditorDriver
    {
        public static void MouseAt(Vector2Int cell)
        {
            Input.SetMousePosition(Board.CellToScreen(cell));
            EngineLoop.Frame();
        }

        public static void Key(Key key)
        {
            InputState.PressKey(key);
            EngineLoop.Frame();
            InputState.ReleaseKey(key);
            EngineLoop.Frame();
        }

        public static void Click(int button, Vector2Int cell)
        {
            MouseAt(cell);
            Input.SetKey(KeyCode.Mouse0 + button, true);
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Mouse0 + button, false);
            EngineLoop.Frame();
        }

        /// <summary>Left drag from one cell to another: places the cursor's prefab (or deletes with Ctrl).</summary>
        public static void Drag(Vector2Int from, Vector2Int to, bool ctrl = false)
        {
            if (ctrl) InputState.PressKey(UnityEngine.InputSystem.Key.LeftCtrl);
            MouseAt(from);
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.Frame();
            MouseAt(to);
            Input.SetKey(KeyCode.Mouse0, false);
            EngineLoop.Frame();
            if (ctrl) InputState.ReleaseKey(UnityEngine.InputSystem.Key.LeftCtrl);
            EngineLoop.Frame();
        }

        /// <summary>Tab opens the prefab library; the item holding the prefab is picked (pointer up).</summary>
        public static void Select(GameObject prefab)
        {
            Key(UnityEngine.InputSystem.Key.Tab);
            foreach (var item in UIPrefabLibrary.Instance.UIRoot.GetComponentsInChildren<UIPrefabLibraryItem>(true))
            {
                if (item.gameObject.activeSelf && item.PrefabRef != null && item.PrefabRef.gameObject == prefab)
                {
                    item.OnPointerUp(null);
                    EngineLoop.RunFrames(60);
                    return;
                }
            }
            throw new System.InvalidOperationException("prefab not in the library UI: " + prefab.name);
        }

        public static void Place(GameObject prefab, Vector2Int from, Vector2Int to, int rotations = 0)
        {
            Select(prefab);
            MouseAt(from);
            for (int i = 0; i < rotations; i++)
                Key(UnityEngine.InputSystem.Key.R);
            Drag(from, to);
        }
    }
}
