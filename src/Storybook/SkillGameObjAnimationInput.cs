/*
 * Mirrors a SkillGameObj's playing and won flags into two Animator bool parameters every frame,
 * using the parameter ids set in the Inspector.
 */
using UnityEngine;

namespace Storybook
{
    public class SkillGameObjAnimationInput : MonoBehaviour {

        // Animation parameters
        [Header("Animation parameters")]
        public ObjectId isPlayingParameter;
        public ObjectId gameWonParameter;

        // Script references
        [Header("Script references")]
        public SkillGameObj skillGameObj;
        public Animator skillObjAnimator;

        // Update is called once per frame
        void Update () {
            // Both flags are polled each frame rather than on change, so the animator also picks
            // up restores.
            bool isGameWon = skillGameObj.IsGameWon();
            bool isPlaying = skillGameObj.IsPlaying();

            skillObjAnimator.SetBool(isPlayingParameter.Id, isPlaying);
            skillObjAnimator.SetBool(gameWonParameter.Id, isGameWon);
        }
    }
}
