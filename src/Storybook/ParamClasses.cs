/*
 * Defines typed, named parameters, each pairing an ObjectId name with a value, and
 * EventParameters, which groups them in four serialized lists. Getters and setters scan the lists
 * linearly by id. CopyParameter lazily builds per-type id dictionaries on first use, checks that
 * every id in the target exists in the source, then copies values by matching ids. The
 * dictionaries are built once, so list entries added after the first copy are not in them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class EventBoolParameter
    {
        /// <summary>
        /// Every new parameter starts with the same default id; callers such as DamageEvent's
        /// constructor overwrite it with SetId before use.
        /// </summary>
        public ObjectId parameterId = new ObjectId("Parameter Id", ObjectId.Usage.Animator);
        public bool value;

        /// <summary>
        /// Copies both the id and the value; the id goes through SetId into this parameter's
        /// existing ObjectId.
        /// </summary>
        public void CopyParameter(EventBoolParameter toCopy)
        {
            parameterId.SetId(toCopy.parameterId);
            value = toCopy.value;
        }
    }

    [Serializable]
    public class EventFloatParameter
    {
        public ObjectId parameterId = new ObjectId("Parameter Id", ObjectId.Usage.Animator);
        public float value;

        public void CopyParameter(EventFloatParameter toCopy)
        {
            parameterId.SetId(toCopy.parameterId);
            value = toCopy.value;
        }
    }

    [Serializable]
    public class EventStringParameter
    {
        public ObjectId parameterId = new ObjectId("Parameter Id", ObjectId.Usage.Animator);
        public string value;

        public void CopyParameter(EventStringParameter toCopy)
        {
            parameterId.SetId(toCopy.parameterId);
            value = toCopy.value;
        }
    }

    [Serializable]
    public class GenericEventParameter
    {
        public ObjectId parameterId = new ObjectId("Parameter Id", ObjectId.Usage.Animator);
        /// <summary>
        /// Unlike the other parameter types, EventParameters keeps no list of this one, so it never
        /// takes part in lookups or copies.
        /// </summary>
        public int value;

        public void CopyParameter(GenericEventParameter toCopy)
        {
            parameterId.SetId(toCopy.parameterId);
            value = toCopy.value;
        }
    }

    [Serializable]
    public class EventObjectIdParameter
    {
        public ObjectId parameterId = new ObjectId("Parameter Id", ObjectId.Usage.Animator);
        public ObjectId value = new ObjectId("Value Id", ObjectId.Usage.Animator);

        /// <summary>
        /// Like the other parameter types, the value is copied by SetId, so it is not shared with
        /// toCopy.
        /// </summary>
        public void CopyParameter(EventObjectIdParameter toCopy)
        {
            parameterId.SetId(toCopy.parameterId);
            value.SetId(toCopy.value);
        }
    }

    [Serializable]
    public class EventParameters
    {
        /// <summary>
        /// These serialized lists hold the parameters; wrappers such as DamageEvent index into them
        /// by position, so order matters.
        /// </summary>
        public List<EventBoolParameter> boolParameterList = new List<EventBoolParameter>();
        public List<EventFloatParameter> floatParameterList = new List<EventFloatParameter>();
        public List<EventStringParameter> stringParameterList = new List<EventStringParameter>();
        public List<EventObjectIdParameter> objectIdParameterList = new List<EventObjectIdParameter>();

        /// <summary>
        /// Id-to-parameter maps used only by CopyParameter and IsCompatible; they hold the same
        /// objects as the lists, so a write through either reaches both.
        /// </summary>
        private Dictionary<ObjectId, EventBoolParameter> m_BoolParameterDictionary = new Dictionary<ObjectId, EventBoolParameter>();
        private Dictionary<ObjectId, EventFloatParameter> m_FloatParameterDictionary = new Dictionary<ObjectId, EventFloatParameter>();
        private Dictionary<ObjectId, EventStringParameter> m_StringParameterDictionary = new Dictionary<ObjectId, EventStringParameter>();
        private Dictionary<ObjectId, EventObjectIdParameter> m_ObjectIdParameterDictionary = new Dictionary<ObjectId, EventObjectIdParameter>();

        /// <summary>
        /// Set once FillParametersMap has run; nothing clears it, so the maps are never rebuilt.
        /// </summary>
        private bool m_HasFilledDictionary = false;

        /// <summary>
        /// Copies into this set from toCopy for each id this set has; ids that only toCopy has are
        /// ignored. Returns false and changes nothing when one of this set's ids is missing from
        /// toCopy. Example: this set has float Damage and toCopy has floats Damage and Speed, so
        /// only Damage is copied and true is returned.
        /// </summary>
        public bool CopyParameter(EventParameters toCopy)
        {
            if (!m_HasFilledDictionary)
                FillParametersMap();
            // The source's maps are built here too, since IsCompatible and the copy loops read
            // them directly.
            if (!toCopy.m_HasFilledDictionary)
                toCopy.FillParametersMap();
            if (!IsCompatible(toCopy))
            {
                return false;
            }

            // Keys are read from this set's maps; indexing toCopy's maps with them cannot miss,
            // because IsCompatible has just confirmed each one.
            IEnumerable<ObjectId> boolParameterKeys = m_BoolParameterDictionary.Keys;
            IEnumerable<ObjectId> floatParameterKeys = m_FloatParameterDictionary.Keys;
            IEnumerable<ObjectId> objectIdParameterKeys = m_ObjectIdParameterDictionary.Keys;
            IEnumerable<ObjectId> stringParameterKeys = m_StringParameterDictionary.Keys;

            // Copies per entry rather than swapping objects, so the objects in this set's lists
            // keep their identity and only their fields change.
            foreach (ObjectId key in boolParameterKeys)
            {
                m_BoolParameterDictionary[key].CopyParameter(toCopy.m_BoolParameterDictionary[key]);
            }

            foreach (ObjectId key in floatParameterKeys)
            {
                m_FloatParameterDictionary[key].CopyParameter(toCopy.m_FloatParameterDictionary[key]);
            }

            foreach (ObjectId key in objectIdParameterKeys)
            {
                m_ObjectIdParameterDictionary[key].CopyParameter(toCopy.m_ObjectIdParameterDictionary[key]);
            }

            foreach (ObjectId key in stringParameterKeys) {
                m_StringParameterDictionary[key].CopyParameter(toCopy.m_StringParameterDictionary[key]);
            }

            return true;
        }

        /// <summary>
        /// Setters scan the list and update only the first matching entry; an unknown id is ignored
        /// without error.
        /// </summary>
        public void SetBoolParameter(ObjectId paramId, bool value)
        {
            SetParameter(paramId, boolParameterList, value);
        }

        /// <summary>
        /// Getters return the first match's value, or a default when none matches: false, 0 and
        /// string.Empty for the bool, float and string getters.
        /// </summary>
        public bool GetBoolParameter(ObjectId paramId)
        {
            return GetParameter(paramId, boolParameterList);
        }

        public void SetFloatParameter(ObjectId paramId, float value)
        {
            SetParameter(paramId, floatParameterList, value);
        }

        public float GetFloatParameter(ObjectId paramId)
        {
            return GetParameter(paramId, floatParameterList);
        }

        public void SetStringParameter(ObjectId paramId, string value)
        {
            SetParameter(paramId, stringParameterList, value);
        }

        public string GetStringParameter(ObjectId paramId) {
            return GetParameter(paramId, stringParameterList);
        }

        public void SetObjectIdParameter(ObjectId paramId, ObjectId value) {
            SetParameter(paramId, objectIdParameterList, value);
        }

        public ObjectId GetObjectIdParameter(ObjectId paramId) {
            return GetParameter(paramId, objectIdParameterList);
        }

        /// <summary>
        /// Builds the four maps from the lists. A repeated id logs an error and the later entry
        /// replaces the earlier one, so the map then disagrees with the linear getters, which
        /// return the first.
        /// </summary>
        private void FillParametersMap()
        {
            for (int i = 0; i < boolParameterList.Count; ++i)
            {
                ObjectId paramId = boolParameterList[i].parameterId;
                if (m_BoolParameterDictionary.ContainsKey(paramId))
                {
                    // Logging does not stop the fill; the loop continues and the replacement still
                    // happens.
                    Debug.LogErrorFormat("FillParametersMap() parameterMap duplicated key. Will replace. key = {0};", paramId.ToString());
                }
                m_BoolParameterDictionary[paramId] = boolParameterList[i];
            }

            for (int i = 0; i < floatParameterList.Count; ++i)
            {
                ObjectId paramId = floatParameterList[i].parameterId;
                if (m_FloatParameterDictionary.ContainsKey(paramId))
                {
                    Debug.LogErrorFormat("FillParametersMap() parameterMap duplicated key. Will replace. key = {0};", paramId.ToString());
                }
                m_FloatParameterDictionary[paramId] = floatParameterList[i];
            }

            for (int i = 0; i < objectIdParameterList.Count; ++i)
            {
                ObjectId paramId = objectIdParameterList[i].parameterId;
                if (m_ObjectIdParameterDictionary.ContainsKey(paramId))
                {
                    Debug.LogErrorFormat("FillParametersMap() parameterMap duplicated key. Will replace. key = {0};", paramId.ToString());
                }
                m_ObjectIdParameterDictionary[paramId] = objectIdParameterList[i];
            }

            for (int i = 0; i < stringParameterList.Count; ++i)
            {
                ObjectId paramId = stringParameterList[i].parameterId;
                if (m_StringParameterDictionary.ContainsKey(paramId))
                {
                    Debug.LogErrorFormat("FillParametersMap() parameterMap duplicated key. Will replace. key = {0};", paramId.ToString());
                }
                m_StringParameterDictionary[paramId] = stringParameterList[i];
            }

            m_HasFilledDictionary = true;
        }

        /// <summary>
        /// Checks one direction only: every id in this set's four maps must be in other's maps,
        /// while ids that only other has are allowed. It stops at the first missing id and logs it.
        /// </summary>
        private bool IsCompatible(EventParameters other)
        {
            IEnumerable<ObjectId> keys;

            keys = m_BoolParameterDictionary.Keys;

            foreach (ObjectId key in keys)
            {
                if (!other.m_BoolParameterDictionary.ContainsKey(key))
                {
                    Debug.LogErrorFormat("IsCompatible Key missing in other: {0}", key);
                    // Returning early leaves later types unchecked, but one miss is enough to
                    // refuse the copy.
                    return false;
                }
            }

            keys = m_FloatParameterDictionary.Keys;

            foreach (ObjectId key in keys)
            {
                if (!other.m_FloatParameterDictionary.ContainsKey(key))
                {
                    Debug.LogErrorFormat("IsCompatible Key missing in other: {0}", key);
                    return false;
                }
            }

            keys = m_ObjectIdParameterDictionary.Keys;

            foreach (ObjectId key in keys)
            {
                if (!other.m_ObjectIdParameterDictionary.ContainsKey(key))
                {
                    Debug.LogErrorFormat("IsCompatible Key missing in other: {0}", key);
                    return false;
                }
            }

            keys = m_StringParameterDictionary.Keys;

            foreach (ObjectId key in keys)
            {
                if (!other.m_StringParameterDictionary.ContainsKey(key))
                {
                    Debug.LogErrorFormat("IsCompatible Key missing in other: {0}", key);
                    return false;
                }
            }

            return true;
        }

        private void SetParameter(ObjectId paramId, List<EventBoolParameter> paramList, bool value)
        {
            for (int i = 0; i < paramList.Count; ++i)
            {
                EventBoolParameter param = paramList[i];
                if (paramId == param.parameterId)
                {
                    param.value = value;
                    break;
                }
            }
        }

        /// <summary>
        /// Linear, so cost grows with list length, but it works before the maps exist.
        /// </summary>
        private bool GetParameter(ObjectId paramId, List<EventBoolParameter> paramList)
        {
            for (int i = 0; i < paramList.Count; ++i)
            {
                EventBoolParameter param = paramList[i];
                if (paramId == param.parameterId)
                {
                    return param.value;
                }
            }
            // A stored false gives the same result, so a caller cannot tell a missing id from a
            // false value.
            return false;
        }

        private void SetParameter(ObjectId paramId, List<EventFloatParameter> paramList, float value)
        {
            for (int i = 0; i < paramList.Count; ++i)
            {
                EventFloatParameter param = paramList[i];
                if (paramId == param.parameterId)
                {
                    param.value = value;
                    break;
                }
            }
        }

        private float GetParameter(ObjectId paramId, List<EventFloatParameter> paramList)
        {
            for (int i = 0; i < paramList.Count; ++i)
            {
                EventFloatParameter param = paramList[i];
                if (paramId == param.parameterId)
                {
                    return param.value;
                }
            }
            // 0.0f for a missing id, the same as a stored zero.
            return 0.0f;
        }

        private void SetParameter(ObjectId paramId, List<EventStringParameter> paramList, string value)
        {
            for (int i = 0; i < paramList.Count; ++i)
            {
                EventStringParameter param = paramList[i];
                if (paramId == param.parameterId)
                {
                    param.value = value;
                    break;
                }
            }
        }

        private string GetParameter(ObjectId paramId, List<EventStringParameter> paramList)
        {
            for (int i = 0; i < paramList.Count; ++i)
            {
                EventStringParameter param = paramList[i];
                if (paramId == param.parameterId)
                {
                    return param.value;
                }
            }
            // string.Empty for a missing id; a stored null string comes back as null.
            return string.Empty;
        }

        private void SetParameter(ObjectId paramId, List<EventObjectIdParameter> paramList, ObjectId value) {
            for (int i = 0; i < paramList.Count; ++i) {
                EventObjectIdParameter param = paramList[i];
                if (paramId == param.parameterId) {
                    // The matched value is updated in place through SetId rather than replaced by
                    // the given instance.
                    param.value.SetId(value);
                    break;
                }
            }
        }

        private ObjectId GetParameter(ObjectId paramId, List<EventObjectIdParameter> paramList) {
            for (int i = 0; i < paramList.Count; ++i) {
                EventObjectIdParameter param = paramList[i];
                if (paramId == param.parameterId) {
                    return param.value;
                }
            }
            return paramId;
        }
    }
}
