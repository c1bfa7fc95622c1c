/*
 * Plays a sound when the brigade's formation manager reports a failed formation activation, but
 * only when the failure reason is PHYSICAL. The listener is added in Start and removed in
 * OnDestroy. Each event reads the failed formation from the brigade at that moment.
 */
using UnityEngine;

namespace Storybook
{
    public class FormationFailAudioInput : MonoBehaviour
    {
        [SerializeField]
        private Brigade brigade;

        [SerializeField]
        private SoundComponent soundComponent;

        [SerializeField]
        private ObjectId formationFailSoundEventId = new ObjectId("Formation fail sound event Id", ObjectId.Usage.Animator);


        private void Start()
        {
            brigade.GetFormationManager().formationFailEvent.AddListener(OnFormationFailEvent);
        }

        private void OnDestroy()
        {
            brigade.GetFormationManager().formationFailEvent.RemoveListener(OnFormationFailEvent);
        }

        private void OnFormationFailEvent()
        {
            IFormation formationActivationFailed = brigade.FormationActivationFailed;

            if (formationActivationFailed.GetFailedFormationReason() == FailedFormationReason.PHYSICAL)
            {
                soundComponent.Play(formationFailSoundEventId);
            }
        }
    }
}
