/*
 * Turns a breakable object's parry, damage and death notifications into sound events. Each handler
 * plays through the shared SoundComponent, and damage and death both drive the same damage sound
 * event, differing only in the value given to its parameter.
 */
using UnityEngine;

namespace Storybook
{
    public class BreakableAudioInput : MonoBehaviour
    {
        [SerializeField]
        private SoundComponent soundComponent;

        [SerializeField]
        private Breakable breakableObject;

        [SerializeField]
        private ObjectId parrySoundEventId = new ObjectId("Parry SoundEvent Id", ObjectId.Usage.Animator);

        [SerializeField]
        private ObjectId damageSoundEventId = new ObjectId("Damage SoundEvent Id", ObjectId.Usage.Animator);

        [SerializeField]
        private ObjectId damageParameterId = new ObjectId("Damage parameter Id", ObjectId.Usage.Animator);

        [SerializeField]
        private float deathdamageParameterValue = 2.0f;

        /// <summary>
        /// The EventParameters argument is not read; the signature only matches EventWithParameters
        /// listeners.
        /// </summary>
        public void OnParryReceived(EventParameters parameters)
        {
            soundComponent.Play(parrySoundEventId);
        }

        public void OnDamageReceived(EventParameters parameters)
        {
            float percentage = breakableObject.GetDamagePercentage();
            // At a percentage of 1 or more nothing plays here; OnDeathReceived plays the same
            // event with deathdamageParameterValue instead.
            if (percentage < 1.0f)
            {
                soundComponent.SetParameter(damageSoundEventId, damageParameterId, percentage);
                soundComponent.Play(damageSoundEventId);
            }
        }

        public void OnDeathReceived(EventParameters parameters)
        {
            soundComponent.SetParameter(damageSoundEventId, damageParameterId, deathdamageParameterValue);
            soundComponent.Play(damageSoundEventId);
        }
    }
}
