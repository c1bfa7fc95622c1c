/*
 * State machine behaviour that restarts the current animator state at a position read from a float
 * parameter, at the callbacks its flags choose. With the update flag set, it seeks again on every
 * state update, so the parameter drives the state's position directly.
 */
using UnityEngine;

namespace Storybook
{
    public class SetAnimationFrame : StateMachineBehaviour
    {
        //////////////////////////////////////////////////////////////////////////
        [Header("Frame")]
        public ObjectId frameParameter;

        //////////////////////////////////////////////////////////////////////////
        [Header("Set Option")]
        public bool setOnEnter;
        public bool setOnUpdate;
        public bool setOnExit;

        //////////////////////////////////////////////////////////////////////////
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (this.setOnEnter)
                this.UpdateFrame(animator, stateInfo, layerIndex);
        }

        //////////////////////////////////////////////////////////////////////////
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (this.setOnUpdate)
                this.UpdateFrame(animator, stateInfo, layerIndex);
        }

        //////////////////////////////////////////////////////////////////////////
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (this.setOnExit)
                this.UpdateFrame(animator, stateInfo, layerIndex);
        }

        //////////////////////////////////////////////////////////////////////////
        private void UpdateFrame(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The float is passed to Play as normalized time, so 0.5 places the state halfway
            // through and 0 at its start.
            var frame = animator.GetFloat(this.frameParameter.Id);
            animator.Play(stateInfo.fullPathHash, layerIndex, frame);
        }
    }
}
