using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Maps Spine animation events to sound events: an event's ObjectId parameter chooses which
    /// sound to play or stop.
    /// </summary>
    public class SpineEventSoundComponent : MonoBehaviour
    {
        #region Subclasses
        /// Class to define the association between the Spine parameter id and the Sound parameter id
        [System.Serializable]
        public class SpineEventSoundEvent
        {
            /// <summary>
            /// Key read from the Spine event's parameter value.
            /// </summary>
            public ObjectId spineParameterId;
            public ObjectId soundEventId;
        }
        #endregion

        #region Fields
        [Header("Components")]
        /// Reference to the sound component
        public SoundComponent soundComponent;

        [Header("Audio events")]
        /// The sound parameters list
        public List<SpineEventSoundEvent> soundEventsList;

        [Header("General")]
        /// The event id of the Spine event
        public ObjectId eventId = new ObjectId("Event Id", ObjectId.Usage.Animator);
        /// Correspondence between spine parameter ids and sound parameter ids
        private Dictionary<ObjectId, ObjectId> m_soundEventMap = new Dictionary<ObjectId, ObjectId>();
        #endregion

        #region Public methods
        /// Plays the sound associate with the parameters
        public void Play(EventParameters eventParameters)
        {
            EventObjectIdParameter idParameter = FindEventObjectIdParameter(eventParameters, eventId);
            if(idParameter != null)
            {
                ObjectId soundEventId = FindSoundEventId(idParameter.value);
                // Ids with no entry in soundEventsList are ignored silently.
                if(soundEventId != null)
                {
                    soundComponent.Play(soundEventId);
                }
            }
        }

        /// Stops the sound associated with the parameters
        public void Stop(EventParameters eventParameters)
        {
            EventObjectIdParameter idParameter = FindEventObjectIdParameter(eventParameters, eventId);
            if(idParameter != null)
            {
                ObjectId soundEventId = FindSoundEventId(idParameter.value);
                if(soundEventId != null)
                {
                    soundComponent.Stop(soundEventId);
                }
            }
        }
        #endregion

        #region private methods
        /// Unity callback
        private void Start()
        {
            // The map is built in Start, so Play or Stop called before Start finds nothing. When
            // one Spine id appears twice, the later entry wins.
            foreach(SpineEventSoundEvent soundParameter in soundEventsList)
            {
                m_soundEventMap[soundParameter.spineParameterId] = soundParameter.soundEventId;
            }
        }

        // Finds a specific EventObjectIdParameter in a given EventParameters
        // Returns the parameter if it finds it, returns null if it doesn't
        private EventObjectIdParameter FindEventObjectIdParameter(EventParameters eventParameters, ObjectId parameterId)
        {
            EventObjectIdParameter parameter = null;
            // Only the first parameter whose parameterId matches is used.
            foreach(EventObjectIdParameter currentParameter in eventParameters.objectIdParameterList)
            {
                if(currentParameter.parameterId == parameterId)
                {
                    parameter = currentParameter;
                    break;
                }
            }

            return parameter;
        }

        // Finds a Sound event id using a Spine event parameter id
        // Returns the sound event id if it its found, returns null if it doesn't
        private ObjectId FindSoundEventId(ObjectId spineParameterId)
        {
            ObjectId soundEventId = null;
            // TryGetValue leaves soundEventId null when the key is missing.
            m_soundEventMap.TryGetValue(spineParameterId, out soundEventId);
            return soundEventId;
        }

        #endregion
    }
}
