/*
 * Transition rule that passes on each evaluation made while the platform is not in background
 * execution.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(fileName = "ForegroundTransitionRule", menuName = "GameDB/TransitionRule/ForegroundTransitionRule", order = 1)]
    public class ForegroundTransitionRule : TransitionRule
    {
        public override bool Evaluate()
        {
            return !PlatformSystem.Instance.IsInBackgroundExecution;
        }
    }
}
