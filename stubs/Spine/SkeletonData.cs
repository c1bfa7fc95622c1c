// Stand-in for Spine's skeleton data (the Spine runtime is absent): bones, slots, skins, events and animations that the host fills in.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        internal readonly ExposedList<BoneData> bones = new ExposedList<BoneData>();
        internal readonly ExposedList<SlotData> slots = new ExposedList<SlotData>();
        internal readonly ExposedList<EventData> events = new ExposedList<EventData>();
        internal readonly ExposedList<Animation> animations = new ExposedList<Animation>();
        internal Skin defaultSkin;

        public string Name { get; set; }

        /// <summary>Bones, parents before children; a bone's index is its place here.</summary>
        public ExposedList<BoneData> Bones { get { return bones; } }

        /// <summary>Slots in draw order; a slot's index is its place here.</summary>
        public ExposedList<SlotData> Slots { get { return slots; } }

        public ExposedList<EventData> Events { get { return events; } }

        public ExposedList<Animation> Animations { get { return animations; } }

        /// <summary>The skin that attachments are looked up in.</summary>
        public Skin DefaultSkin { get { return defaultSkin; } set { defaultSkin = value; } }

        /// <summary>The animation with this name, or null.</summary>
        public Animation FindAnimation(string animationName)
        {
            if (animationName == null)
            {
                throw new ArgumentNullException("animationName");
            }
            foreach (Animation animation in animations)
            {
                if (animation.name == animationName)
                {
                    return animation;
                }
            }
            return null;
        }

        internal int FindBoneIndex(BoneData boneData)
        {
            for (int i = 0; i < bones.Count; i++)
            {
                if (bones.Items[i] == boneData)
                {
                    return i;
                }
            }
            return -1;
        }

        internal int FindSlotIndex(string slotName)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots.Items[i].name == slotName)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class BoneData
    {
        internal string name;
        internal BoneData parent;
        internal float x, y, rotation, scaleX = 1, scaleY = 1;

        public BoneData(string name, BoneData parent)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            this.name = name;
            this.parent = parent;
        }

        public string Name { get { return name; } }
        public BoneData Parent { get { return parent; } }
        public float X { get { return x; } set { x = value; } }
        public float Y { get { return y; } set { y = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public float ScaleX { get { return scaleX; } set { scaleX = value; } }
        public float ScaleY { get { return scaleY; } set { scaleY = value; } }
    }

    public class SlotData
    {
        internal string name;
        internal BoneData boneData;
        internal string attachmentName;
        internal float r = 1, g = 1, b = 1, a = 1;

        public SlotData(string name, BoneData boneData)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            this.name = name;
            // A null boneData is kept in this stub, unlike Spine's SlotData, which throws
            // ArgumentNullException for it.
            this.boneData = boneData;
        }

        public string Name { get { return name; } }
        public BoneData BoneData { get { return boneData; } }

        /// <summary>The attachment the slot shows in the setup pose, or null.</summary>
        public string AttachmentName { get { return attachmentName; } set { attachmentName = value; } }

        public float R { get { return r; } set { r = value; } }
        public float G { get { return g; } set { g = value; } }
        public float B { get { return b; } set { b = value; } }
        public float A { get { return a; } set { a = value; } }
    }

    /// <summary>Attachments by slot index and name.</summary>
    public class Skin
    {
        private readonly Dictionary<string, Attachment> m_attachments = new Dictionary<string, Attachment>();

        public Skin(string name)
        {
            // A null name is kept in this stub, unlike Spine's Skin, which throws
            // ArgumentNullException.
            Name = name;
        }

        public string Name { get; private set; }

        public void AddAttachment(int slotIndex, string name, Attachment attachment)
        {
            // A null attachment is stored here without a check, unlike Spine's Skin, which throws
            // ArgumentNullException for one.
            m_attachments[slotIndex + "/" + name] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment attachment;
            m_attachments.TryGetValue(slotIndex + "/" + name, out attachment);
            return attachment;
        }
    }

    /// <summary>Something a slot shows (a region, a mesh, a bounding box); only its name is kept.</summary>
    public class Attachment
    {
        public Attachment(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A named event of the skeleton, with the default values its keys carry.</summary>
    public class EventData
    {
        public EventData(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            Name = name;
        }

        public string Name { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>An event key on an animation's timeline; what the Event callbacks receive.</summary>
    public class Event
    {
        public Event(float time, EventData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            Time = time;
            Data = data;
            Int = data.Int;
            Float = data.Float;
            String = data.String;
        }

        public EventData Data { get; private set; }
        public float Time { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public override string ToString()
        {
            return Data.Name;
        }
    }

    /// <summary>A page of a texture atlas, as a TextureLoader receives it.</summary>
    public class AtlasPage
    {
        public string name;
    }
}
