/*
 * Transition rule that passes on each evaluation made while the platform reports background
 * execution; it keeps no state.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(fileName = "BackgroundTransitionRule", menuName = "GameDB/TransitionRule/BackgroundTransitionRule", order = 1)]
    public class BackgroundTransitionRule : TransitionRule
    {
        public override bool Evaluate()
        {
            return PlatformSystem.Instance.IsInBackgroundExecution;
        }
    }
}
