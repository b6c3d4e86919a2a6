// Stand-in for spine-unity (namespace Spine.Unity): SkeletonAnimation, SkeletonGraphic and their data assets, advanced by the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public class AtlasAssetBase : ScriptableObject
    {
        public Material[] materials = new Material[] { new Material(Shader.Find("Spine/Skeleton")) };

        public Material PrimaryMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
        }
    }

    /// <summary>
    /// Holds what an exported skeleton would give: the animation length used for animations that
    /// are first named at run time, and the skeleton's bounds.
    /// </summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAssetBase[] atlasAssets = new AtlasAssetBase[] { ScriptableObject.CreateInstance<AtlasAssetBase>() };
        public float defaultAnimationDuration = 1f;
        public Rect bounds = new Rect(-100f, 0f, 200f, 300f);

        [NonSerialized]
        private SkeletonData skeletonData;

        /// <summary>
        /// The quiet argument is ignored and nothing is read from an exported file. The data is
        /// built once from this asset's fields, so later field changes do not reach it.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null)
            {
                skeletonData = new SkeletonData();
                skeletonData.DefaultAnimationDuration = defaultAnimationDuration;
                skeletonData.X = bounds.x;
                skeletonData.Y = bounds.y;
                skeletonData.Width = bounds.width;
                skeletonData.Height = bounds.height;
            }
            return skeletonData;
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public bool initialFlipX, initialFlipY;

        [NonSerialized]
        private Skeleton skel;
        [NonSerialized]
        private readonly Dictionary<Material, Material> customMaterialOverride = new Dictionary<Material, Material>();

        public SkeletonDataAsset SkeletonDataAsset
        {
            get { return skeletonDataAsset; }
        }

        public Dictionary<Material, Material> CustomMaterialOverride
        {
            get { return customMaterialOverride; }
        }

        public Skeleton skeleton
        {
            get { if (skel == null) Initialize(false); return skel; }
        }

        public Skeleton Skeleton
        {
            get { return skeleton; }
        }

        public virtual void Initialize(bool overwrite)
        {
            if (skel != null && !overwrite) return;
            if (skeletonDataAsset == null) skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skel = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            skel.ScaleX = initialFlipX ? -1f : 1f;
            skel.ScaleY = initialFlipY ? -1f : 1f;
            if (!string.IsNullOrEmpty(initialSkinName)) skel.SetSkin(initialSkinName);
            skel.SetSlotsToSetupPose();
        }

        protected virtual void Awake()
        {
            Initialize(false);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public float timeScale = 1f;

        [NonSerialized]
        private AnimationState animationState;

        public AnimationState state
        {
            get { if (animationState == null) Initialize(false); return animationState; }
        }

        public AnimationState AnimationState
        {
            get { return state; }
        }

        public string AnimationName
        {
            get
            {
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
        }

        public override void Initialize(bool overwrite)
        {
            bool rebuild = overwrite || animationState == null;
            base.Initialize(overwrite);
            if (rebuild) animationState = new AnimationState(skeleton.Data);
        }

        protected virtual void Update()
        {
            state.Update(Time.deltaTime * timeScale);
            state.Apply(skeleton);
        }
    }

    public class SkeletonGraphic : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public bool initialFlipX, initialFlipY;

        [NonSerialized]
        private Skeleton skel;
        [NonSerialized]
        private AnimationState animationState;

        public Skeleton Skeleton
        {
            get { if (skel == null) Initialize(false); return skel; }
        }

        public AnimationState AnimationState
        {
            get { if (animationState == null) Initialize(false); return animationState; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform ?? GetComponent<RectTransform>(); }
        }

        public void Initialize(bool overwrite)
        {
            if (skel != null && !overwrite) return;
            if (skeletonDataAsset == null) skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skel = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            skel.ScaleX = initialFlipX ? -1f : 1f;
            skel.ScaleY = initialFlipY ? -1f : 1f;
            if (!string.IsNullOrEmpty(initialSkinName)) skel.SetSkin(initialSkinName);
            skel.SetSlotsToSetupPose();
            animationState = new AnimationState(skel.Data);
        }

        public bool MatchRectTransformWithBounds()
        {
            SkeletonData data = Skeleton.Data;
            RectTransform rt = rectTransform;
            if (rt == null || data.Width <= 0f || data.Height <= 0f) return false;
            rt.sizeDelta = new Vector2(data.Width, data.Height);
            rt.pivot = new Vector2(-data.X / data.Width, -data.Y / data.Height);
            return true;
        }

        private void Awake()
        {
            Initialize(false);
        }

        private void Update()
        {
            // This stub has no timeScale, so time always advances at the engine's rate.
            // spine-unity's SkeletonGraphic multiplies the delta by its timeScale.
            AnimationState.Update(Time.deltaTime);
            AnimationState.Apply(Skeleton);
        }
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Slot slot, Color color)
        {
            slot.R = color.r;
            slot.G = color.g;
            slot.B = color.b;
            slot.A = color.a;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSlot : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAttachment : Attribute
    {
    }
}

namespace Spine.Unity.AttachmentTools
{
    public static class AttachmentCloneExtensions
    {
        /// <summary>
        /// The clone carries over only the name, sprite and material; spine-unity's clone also
        /// copies the attachment's own data.
        /// </summary>
        public static Attachment GetRemappedClone(this Attachment o, Sprite sprite, Material sourceMaterial)
        {
            if (o == null) return null;
            var clone = new Attachment(o.Name);
            clone.Sprite = sprite;
            clone.Material = sourceMaterial;
            return clone;
        }
    }
}
