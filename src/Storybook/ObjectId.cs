/*
 * Stores an integer id for a name so animator parameters or shader properties can be looked up by
 * number instead of by string. The usage given at construction picks which Unity routine turns a
 * name into that number. Equality and hashing look only at the stored integer, so ids with
 * different usages but equal numbers count as equal. Zero marks an invalid id.
 */
using System;
using UnityEngine;

namespace Storybook {
    [Serializable]
    public class ObjectId : ISerializationCallbackReceiver {
        [SerializeField, HideInInspector] int objectId;
        /// <summary>
        /// The usage is kept so that later SetId(string) calls hash with the same routine as the
        /// constructor did.
        /// </summary>
        [SerializeField, HideInInspector] Usage m_usage = Usage.Animator;

        public ObjectId(string name = "", Usage usage = Usage.Animator) {
            m_usage = usage;
            SetId(name);
        }
        /// <summary>
        /// Copies the usage and the number as they are, without hashing the name again.
        /// </summary>
        public ObjectId(ObjectId other) {
            m_usage = other.m_usage;
            objectId = other.objectId;
        }

        /// <summary>
        /// Lets an ObjectId be passed wherever Unity expects an int id; converting a null reference
        /// throws, because Id is read on it.
        /// </summary>
        public static implicit operator int(ObjectId obj) {
			return obj.Id;
		}

        public int Id {
            get { return objectId; }
        }

        public const int INVALID_ID = 0;

        public void SetId(string name) {
            objectId = StringToId(name, m_usage);
        }

        public void SetInvalid() {
            objectId = INVALID_ID;
        }
        public bool IsInvalid() {
            return objectId == INVALID_ID;
        }
        /// <summary>
        /// Copies only the number, so this object keeps its own usage for later SetId(string)
        /// calls.
        /// </summary>
        public void SetId(ObjectId other) {
            objectId = other.objectId;
        }

        public enum Usage {Animator, Shader}

        public static int StringToId(string name, Usage usage)
        {
            switch (usage)
            {
                case Usage.Animator: return Animator.StringToHash(name);
                case Usage.Shader: return Shader.PropertyToID(name);
                // Any enum value other than the two named ones falls back to animator hashing.
                default: return Animator.StringToHash(name);
            }
        }

        public static bool operator ==(ObjectId first, ObjectId second) {
            // object.Equals is used instead of == so the null checks don't call this operator
            // again and recurse.
            var isNullFirst = object.Equals(first, null);
            var isNullSecond = object.Equals(second, null);
            // if either is null, return whether both are null
            if (isNullFirst || isNullSecond)
                return isNullFirst && isNullSecond;
            // return equality
            return first.objectId == second.objectId;
        }
        public static bool operator !=(ObjectId first, ObjectId second) {
            var isNullFirst = object.Equals(first, null);
            var isNullSecond = object.Equals(second, null);
            // if either is null, return whether only one is null
            if (isNullFirst || isNullSecond)
                return !isNullFirst && isNullSecond || isNullFirst && !isNullSecond;
            // return inequality
            return first.objectId != second.objectId;
        }

        /// <summary>
        /// Goes through ==, so a null argument yields false.
        /// </summary>
        public bool Equals(ObjectId other) {
            return other == this;
        }
        public override bool Equals(object o) {
            // An argument that isn't an ObjectId becomes null through the as cast, so the result
            // is false.
            return Equals(o as ObjectId);
        }
        public override int GetHashCode() {
            return Id;
        }

        public void OnBeforeSerialize() {
        }
        public void OnAfterDeserialize() {
        }
    }
}
