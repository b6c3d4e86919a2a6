// Map-object prefabs the QUEST helper's tests place in levels, as PrefabLibrary holds them: the map-object
// parts (MapObject, GlobalAssetId, MapPrefab), the object's own component and its inspector values.
using UnityEngine;

namespace GameTests
{
    /// <summary>
    /// Builds four map-object prefabs (a door, a mechanical door, a lever and a perception check)
    /// and queues them in QuestScene.ExtraPrefabs, which the next BuildBoard appends to the prefab
    /// library and then empties, so Register must run before that board is built. Each fixed
    /// AssetId is the id its prefab carries. Both doors go through Blocking, which places them in
    /// the Connectors group and makes them dynamic path blockers and vision blockers with a fade
    /// animation on a "Skin" child. The lever and the perception check go straight into the
    /// Triggers group.
    /// </summary>
    public static class QuestObjects
    {
        public static readonly AssetId DoorId = new AssetId(900000000000000101);
        public static readonly AssetId MechanicalDoorId = new AssetId(900000000000000102);
        public static readonly AssetId LeverId = new AssetId(900000000000000103);
        public static readonly AssetId PerceptionCheckId = new AssetId(900000000000000104);

        /// <summary>Adds the door, mechanical door and lever prefabs to the library the next board builds.</summary>
        public static void Register()
        {
            // The list is cleared first, so a second Register before a board is built leaves four
            // entries rather than eight.
            QuestScene.ExtraPrefabs.Clear();
            QuestScene.ExtraPrefabs.Add(Door());
            QuestScene.ExtraPrefabs.Add(MechanicalDoor());
            QuestScene.ExtraPrefabs.Add(Lever());
            QuestScene.ExtraPrefabs.Add(PerceptionCheck());
        }

        /// <summary>A door standing on its own floor cell: blocks paths and sight until opened; no portcullis is shown in this skin.</summary>
        private static GameObject Door()
        {
            var go = Blocking("Door", DoorId);
            // Both doors list IsStuck_Bool as their one display property.
            go.AddComponent<MapObjectProperties>().MyDisplayProperties = new[] { MapData.StoredPropertyId.IsStuck_Bool };
            var door = go.AddComponent<global::Door>();
            // The plain door's inspector arrays and curves are set to empty values instead of
            // being left null, and its portcullis list has no entries.
            door.Portcullises = new Transform[0];
            door.OpenSfx = new AudioClip[0];
            door.Ease_SinOut = new AnimationCurve();
            door.Ease_OutBounce = new AnimationCurve();
            return go;
        }

        private static GameObject MechanicalDoor()
        {
            var go = Blocking("MechanicalDoor", MechanicalDoorId);
            go.AddComponent<MapObjectProperties>().MyDisplayProperties = new[] { MapData.StoredPropertyId.IsStuck_Bool };
            var rotation = go.AddComponent<MapObjectRotation>();
            // One 1x1 rotation group rooted at "Rotation0"; the portcullis is made under this
            // root, so it belongs to that rotation.
            var root = Board.Child(go, "Rotation0");
            rotation.Rotations = new[] { new MapObjectRotation.RotationGroupData { Root = root, Size = new Vector2Int(1, 1) } };
            var door = go.AddComponent<global::MechanicalDoor>();
            var portcullis = Board.Child(root, "Portcullis");
            // The portcullis gets a SpriteRenderer and becomes the only entry in Portcullises.
            portcullis.AddComponent<SpriteRenderer>();
            door.Portcullises = new[] { portcullis.transform };
            door.OpenSfx = new AudioClip[0];
            door.HalfOpenSfx = new AudioClip[0];
            door.Ease_SinOut = new AnimationCurve();
            door.Ease_SinInOut = new AnimationCurve();
            return go;
        }

        private static GameObject Lever()
        {
            var go = Board.MapPrefab("Lever", LeverId, PrefabLibraryGroup.Triggers);
            go.AddComponent<InteractableMapObject>();
            // The lever's one display property is TileLink0_Position.
            go.AddComponent<MapObjectProperties>().MyDisplayProperties = new[] { MapData.StoredPropertyId.TileLink0_Position };
            var lever = go.AddComponent<global::Lever>();
            // The "Up" child is the untriggered state's only object, and "Down" is the triggered
            // state's.
            lever.Untriggered = new[] { Board.Child(go, "Up") };
            lever.Triggered = new[] { Board.Child(go, "Down") };
            lever.OpenSfx = new AudioClip[0];
            return go;
        }

        /// <summary>A spot on the floor that rolls for coins when a hero steps on it.</summary>
        private static GameObject PerceptionCheck()
        {
            var go = Board.MapPrefab("PerceptionCheck", PerceptionCheckId, PrefabLibraryGroup.Triggers);
            var states = go.AddComponent<SpriteStates>();
            // The same "Sprite" child serves as the SpriteStates renderer and, through
            // RendererRef.gameObject, as the check's ClothesRef.
            states.RendererRef = Board.Child(go, "Sprite").AddComponent<SpriteRenderer>();
            var check = go.AddComponent<global::PerceptionCheck>();
            check.Reward = global::PerceptionCheck.RewardType.Coins;
            check.ClothesRef = states.RendererRef.gameObject;
            return go;
        }

        private static GameObject Blocking(string name, AssetId id)
        {
            var go = Board.MapPrefab(name, id, PrefabLibraryGroup.Connectors);
            var mo = go.GetComponent<MapObject>();
            mo.IsPathBlocker = PathBlockingType.Dynamic;
            mo.IsVisionBlocker = true;
            // Blocking adds the interactable part and a 0.1-long move-up fade that targets the
            // "Skin" child.
            go.AddComponent<InteractableMapObject>();
            var anims = go.AddComponent<MapObjectAnimations>();
            anims.MoveUpFade_TimeLength = 0.1f;
            anims.MoveUpFade_TransformTarget = Board.Child(go, "Skin").transform;
            return go;
        }
    }
}
