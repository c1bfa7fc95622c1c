/*
 * Passes sound events to a SoundComponent unless the component is muted or none is assigned. Mute
 * and Unmute only flip the flag that both play methods check.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Storybook
{
    public class SoundComponentUI : MonoBehaviour
    {
        [SerializeField]
        bool m_mute;

        [SerializeField]
        SoundComponent m_soundComponent;

        ObjectId m_helpObj = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        public void Mute()
        {
            m_mute = true;
        }

        public void Unmute()
        {
            m_mute = false;
        }

        public void PlayEvent(ObjectId eventId)
        {
            if (m_mute == false && m_soundComponent != null)
                m_soundComponent.Play(eventId);
        }

        public void PlaySoundEvent(string eventId)
        {
            if (m_mute == false && m_soundComponent != null)
            {
                // The string overload reuses one ObjectId, rewriting its id on each call instead
                // of building a new one.
                m_helpObj.SetId(eventId);
                m_soundComponent.Play(m_helpObj);
            }
        }
    }
}
