// Stand-in for Spine's Skeleton, Bone and Slot (the Spine runtime is absent): the posed instance of host-filled skeleton data.
using System;
using UnityEngine;

namespace Spine
{
    public class Skeleton
    {
        internal SkeletonData data;
        internal ExposedList<Bone> bones;
        internal ExposedList<Slot> slots;
        internal float time;

        public Skeleton(SkeletonData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            this.data = data;
            bones = new ExposedList<Bone>(data.bones.Count);
            foreach (BoneData boneData in data.bones)
            {
                bones.Add(new Bone(boneData, this));
            }
            foreach (Bone bone in bones)
            {
                int parentIndex = bone.data.parent == null ? -1 : data.FindBoneIndex(bone.data.parent);
                bone.parent = parentIndex < 0 ? null : bones.Items[parentIndex];
            }
            slots = new ExposedList<Slot>(data.slots.Count);
            foreach (SlotData slotData in data.slots)
            {
                int boneIndex = slotData.boneData == null ? -1 : data.FindBoneIndex(slotData.boneData);
                slots.Add(new Slot(slotData, boneIndex < 0 ? null : bones.Items[boneIndex]));
            }
            SetToSetupPose();
            UpdateWorldTransform();
        }

        public SkeletonData Data { get { return data; } }

        /// <summary>Advances the skeleton's own clock.</summary>
        public void Update(float delta)
        {
            time += delta;
        }

        /// <summary>Computes every bone's world position and rotation from its local pose, parents first.</summary>
        public void UpdateWorldTransform()
        {
            foreach (Bone bone in bones)
            {
                bone.UpdateWorldTransform();
            }
        }

        public void SetToSetupPose()
        {
            SetBonesToSetupPose();
            SetSlotsToSetupPose();
        }

        public void SetBonesToSetupPose()
        {
            foreach (Bone bone in bones)
            {
                bone.SetToSetupPose();
            }
        }

        public void SetSlotsToSetupPose()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                Slot slot = slots.Items[i];
                slot.SetToSetupPose();
                string attachmentName = slot.data.attachmentName;
                slot.Attachment = attachmentName == null ? null : GetAttachment(i, attachmentName);
            }
        }

        /// <summary>The bone with this name, or null.</summary>
        public Bone FindBone(string boneName)
        {
            // No check on a null name here, so it simply finds nothing; the Spine runtime throws
            // ArgumentNullException for a null bone name.
            foreach (Bone bone in bones)
            {
                if (bone.data.name == boneName)
                {
                    return bone;
                }
            }
            return null;
        }

        /// <summary>The slot with this name, or null.</summary>
        public Slot FindSlot(string slotName)
        {
            int index = data.FindSlotIndex(slotName);
            return index < 0 ? null : slots.Items[index];
        }

        /// <summary>Shows the named attachment in the named slot; a null attachment name empties the slot.</summary>
        public void SetAttachment(string slotName, string attachmentName)
        {
            if (slotName == null)
            {
                throw new ArgumentNullException("slotName");
            }
            int index = data.FindSlotIndex(slotName);
            if (index < 0)
            {
                throw new Exception("Slot not found: " + slotName);
            }
            Attachment attachment = null;
            if (attachmentName != null)
            {
                attachment = GetAttachment(index, attachmentName);
                if (attachment == null)
                {
                    throw new Exception("Attachment not found: " + attachmentName + ", for slot: " + slotName);
                }
            }
            slots.Items[index].Attachment = attachment;
        }

        internal Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            // Looks only in the default skin; the Spine runtime looks in the skeleton's current
            // skin first and falls back to the default skin.
            return data.defaultSkin == null ? null : data.defaultSkin.GetAttachment(slotIndex, attachmentName);
        }
    }

    public class Bone
    {
        internal BoneData data;
        internal Skeleton skeleton;
        internal Bone parent;
        internal float x, y, rotation, scaleX, scaleY;
        internal float a, b, c, d, worldX, worldY;

        internal Bone(BoneData data, Skeleton skeleton)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            this.data = data;
            this.skeleton = skeleton;
            SetToSetupPose();
        }

        public BoneData Data { get { return data; } }
        public float X { get { return x; } set { x = value; } }
        public float Y { get { return y; } set { y = value; } }

        /// <summary>Local rotation in degrees.</summary>
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public float WorldX { get { return worldX; } }
        public float WorldY { get { return worldY; } }

        public void SetToSetupPose()
        {
            x = data.x;
            y = data.y;
            rotation = data.rotation;
            scaleX = data.scaleX;
            scaleY = data.scaleY;
        }

        /// <summary>World matrix = parent's world matrix times this bone's local rotate-scale-translate.</summary>
        public void UpdateWorldTransform()
        {
            float radians = rotation * Mathf.Deg2Rad;
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            float la = cos * scaleX;
            float lb = -sin * scaleY;
            float lc = sin * scaleX;
            float ld = cos * scaleY;
            // A root bone's world position here is its local x and y alone; the Spine runtime also
            // adds the skeleton's own position and applies its flips.
            if (parent == null)
            {
                a = la;
                b = lb;
                c = lc;
                d = ld;
                worldX = x;
                worldY = y;
                return;
            }
            worldX = parent.a * x + parent.b * y + parent.worldX;
            worldY = parent.c * x + parent.d * y + parent.worldY;
            a = parent.a * la + parent.b * lc;
            b = parent.a * lb + parent.b * ld;
            c = parent.c * la + parent.d * lc;
            d = parent.c * lb + parent.d * ld;
        }
    }

    public class Slot
    {
        internal SlotData data;
        internal Bone bone;
        internal float r, g, b, a;
        internal Attachment attachment;

        internal Slot(SlotData data, Bone bone)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            this.data = data;
            this.bone = bone;
            SetToSetupPose();
        }

        public SlotData Data { get { return data; } }
        public Bone Bone { get { return bone; } }
        public Attachment Attachment { get { return attachment; } set { attachment = value; } }
        public float R { get { return r; } set { r = value; } }
        public float G { get { return g; } set { g = value; } }
        public float B { get { return b; } set { b = value; } }
        public float A { get { return a; } set { a = value; } }

        public void SetColor(Color color)
        {
            r = color.r;
            g = color.g;
            b = color.b;
            a = color.a;
        }

        /// <summary>
        /// Resets only the color; the Spine runtime's Slot.SetToSetupPose also puts back the setup
        /// attachment, which this stub leaves to Skeleton.SetSlotsToSetupPose.
        /// </summary>
        internal void SetToSetupPose()
        {
            r = data.r;
            g = data.g;
            b = data.b;
            a = data.a;
        }
    }
}
