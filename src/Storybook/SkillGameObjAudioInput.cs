/*
 * Plays the playing sound while a SkillGameObj is enabled, and on disable stops it and plays the
 * won sound if the game was won.
 */
using UnityEngine;

namespace Storybook
{
    public class SkillGameObjAudioInput : MonoBehaviour
    {
        [SerializeField]
        private SkillGameObj skillGameObj;

        [SerializeField]
        private SoundComponent soundComponent;

        [SerializeField]
        private ObjectId isPlaying = new ObjectId("Is playing", ObjectId.Usage.Animator);

        [SerializeField]
        private ObjectId gameWon = new ObjectId("Game won", ObjectId.Usage.Animator);

        // Use this for initialization
        void Awake () {
            // Subscribing in Awake means the disabled notification sent from SkillGameObj's Start
            // is also received; repeated subscriptions are ignored there.
            skillGameObj.SubscribeToSkillGameEvent(OnSkillGameEnabled, OnSkillGameDisabled);
        }

        private void OnSkillGameEnabled()
        {
            soundComponent.Play(isPlaying);
        }

        private void OnSkillGameDisabled()
        {
            soundComponent.Stop(isPlaying);

            if (skillGameObj.IsGameWon())
            {
                soundComponent.Play(gameWon);
            }
        }
    }
}
