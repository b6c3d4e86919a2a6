// Stand-in for the Spine runtime (namespace Spine): skeleton data, skins, slots and an AnimationState whose tracks advance over time.
using System;
using System.Collections.Generic;

namespace Spine
{
    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public float Duration { get; set; }
    }

    public class Attachment
    {
        public Attachment(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        internal UnityEngine.Sprite Sprite;
        internal UnityEngine.Material Material;
    }

    public class SlotData
    {
        public SlotData(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public string AttachmentName { get; set; }
    }

    public class Slot
    {
        public Slot(SlotData data, Skeleton skeleton)
        {
            Data = data;
            Skeleton = skeleton;
        }

        public SlotData Data { get; private set; }
        public Skeleton Skeleton { get; private set; }
        public float R = 1f, G = 1f, B = 1f, A = 1f;
        public Attachment Attachment { get; set; }

        internal void SetToSetupPose()
        {
            R = G = B = A = 1f;
            Attachment = null;
            if (Data.AttachmentName == null) return;
            if (Skeleton.Skin != null) Attachment = Skeleton.Skin.GetAttachment(Data.Index, Data.AttachmentName);
            if (Attachment == null && Skeleton.Data.DefaultSkin != null) Attachment = Skeleton.Data.DefaultSkin.GetAttachment(Data.Index, Data.AttachmentName);
        }
    }

    public class Skin
    {
        private readonly Dictionary<(int, string), Attachment> attachments = new Dictionary<(int, string), Attachment>();

        public Skin(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void AddSkin(Skin skin)
        {
            if (skin == null) return;
            foreach (var pair in skin.attachments) attachments[pair.Key] = pair.Value;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment a;
            return attachments.TryGetValue((slotIndex, name), out a) ? a : null;
        }

        public void SetAttachment(int slotIndex, string name, Attachment attachment)
        {
            attachments[(slotIndex, name)] = attachment;
        }
    }

    /// <summary>
    /// Without exported skeleton files, animations, skins and slots are created the first time a
    /// name is asked for; a new animation lasts DefaultAnimationDuration seconds.
    /// </summary>
    public class SkeletonData
    {
        /// <summary>
        /// An unknown name gives a new animation that lasts DefaultAnimationDuration seconds; the
        /// Spine runtime gives null instead.
        /// </summary>
        internal readonly List<Animation> Animations = new List<Animation>();
        internal readonly List<Skin> Skins = new List<Skin>();
        internal readonly List<SlotData> Slots = new List<SlotData>();
        internal float DefaultAnimationDuration = 1f;
        internal float X, Y, Width, Height;

        public SkeletonData()
        {
            DefaultSkin = new Skin("default");
            Skins.Add(DefaultSkin);
        }

        public Skin DefaultSkin { get; private set; }

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) return null;
            foreach (Animation a in Animations) if (a.Name == animationName) return a;
            var created = new Animation(animationName, DefaultAnimationDuration);
            Animations.Add(created);
            return created;
        }

        public Skin FindSkin(string skinName)
        {
            if (skinName == null) return null;
            // An unknown skin name gives a new, empty skin here; Spine gives null.
            foreach (Skin s in Skins) if (s.Name == skinName) return s;
            var created = new Skin(skinName);
            Skins.Add(created);
            return created;
        }

        internal SlotData FindSlotData(string slotName)
        {
            foreach (SlotData s in Slots) if (s.Name == slotName) return s;
            var created = new SlotData(Slots.Count, slotName);
            Slots.Add(created);
            return created;
        }
    }

    public class Skeleton
    {
        private readonly List<Slot> slots = new List<Slot>();

        public Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (SlotData sd in data.Slots) slots.Add(new Slot(sd, this));
        }

        public SkeletonData Data { get; private set; }
        public Skin Skin { get; private set; }
        public float ScaleX = 1f, ScaleY = 1f;
        public float A = 1f;

        public Slot FindSlot(string slotName)
        {
            foreach (Slot s in slots) if (s.Data.Name == slotName) return s;
            // An unknown slot name makes a new slot here, appended with the next index; Spine
            // gives null.
            var slot = new Slot(Data.FindSlotData(slotName), this);
            slots.Add(slot);
            return slot;
        }

        public void SetSkin(string skinName)
        {
            SetSkin(Data.FindSkin(skinName));
        }

        public void SetSkin(Skin newSkin)
        {
            // Only the reference changes, and no attachments are swapped. In Spine, setting a skin
            // also attaches the new skin's attachments to the slots.
            Skin = newSkin;
        }

        public void SetSlotsToSetupPose()
        {
            foreach (Slot s in slots) s.SetToSetupPose();
        }

        public void SetToSetupPose()
        {
            SetSlotsToSetupPose();
        }
    }

    public class TrackEntry
    {
        internal int completedLoops;

        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
            AnimationEnd = animation.Duration;
        }

        public Animation Animation { get; private set; }
        internal bool Loop { get; set; }
        public float TrackTime { get; set; }
        public float AnimationEnd { get; set; }
    }

    public class AnimationState
    {
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();
        private readonly SkeletonData data;

        public AnimationState(SkeletonData data)
        {
            this.data = data;
        }

        public event TrackEntryDelegate Complete;
        public event TrackEntryDelegate End;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = data.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
            return SetAnimation(trackIndex, animation, loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
            TrackEntry old = tracks[trackIndex];
            var entry = new TrackEntry(animation, loop);
            tracks[trackIndex] = entry;
            if (old != null && End != null) End(old);
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex >= tracks.Count) return;
            TrackEntry old = tracks[trackIndex];
            tracks[trackIndex] = null;
            if (old != null && End != null) End(old);
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry != null) entry.TrackTime += delta;
            }
        }

        /// <summary>
        /// Only Complete events are raised here, and the skeleton is left as it is. Spine poses the
        /// skeleton with the tracks' animations.
        /// </summary>
        public bool Apply(Skeleton skeleton)
        {
            bool applied = false;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null) continue;
                applied = true;
                int loopsDone;
                if (entry.AnimationEnd <= 0f) loopsDone = 1;
                else loopsDone = (int)Math.Floor(entry.TrackTime / entry.AnimationEnd);
                if (!entry.Loop && loopsDone > 1) loopsDone = 1;
                while (entry.completedLoops < loopsDone && tracks[i] == entry)
                {
                    entry.completedLoops++;
                    if (Complete != null) Complete(entry);
                    if (!entry.Loop) break;
                }
            }
            return applied;
        }
    }
}
