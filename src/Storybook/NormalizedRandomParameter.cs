/*
 * On entering an animator state, writes a random value into a float parameter.
 */
using UnityEngine;

namespace Storybook
{
    public class NormalizedRandomParameter : StateMachineBehaviour
    {
        public ObjectId parameterId;
        public float minParameterValue;
        public float maxParameterValue = 5;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Dividing by the maximum scales the result. With min 0 and max 5, a roll of 2.5 gives
            // 0.5, and every result falls between min/max and 1.
            var parameter = Random.Range(this.minParameterValue, this.maxParameterValue) / this.maxParameterValue;
            animator.SetFloat(this.parameterId, parameter);
        }
    }
}
