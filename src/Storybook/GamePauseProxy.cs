/*
 * Three components that each pause one inspector-assigned target. On enable, each hands its target
 * to a pausable helper and subscribes that helper to the game pause event; on disable, it
 * unsubscribes the helper.
 */
using UnityEngine;

namespace Storybook
{
    public class PausableAnimator : MonoBehaviour
    {
        public Animator targetAnimator;
        private PausableObjectAnimator m_pausableObjectAnimator = new PausableObjectAnimator();

        private void OnEnable()
        {
            // The target is set before subscribing, so a pause event never reaches the helper
            // without it. Subscribing copies the current pause flag but leaves the target
            // unchanged until the next PAUSE or UNPAUSE.
            m_pausableObjectAnimator.SetTargetAnimator(targetAnimator);
            m_pausableObjectAnimator.SubscribeToGamePauseEvent();
        }

        private void OnDisable()
        {
            m_pausableObjectAnimator.UnsubscribeFromGamePauseEvent();
        }
    }

    public class PausableParticleSystem : MonoBehaviour
    {
        public ParticleSystem targetParticleSystem;
        private PausableObjectParticleSystem m_pausableObjectParticleSystem = new PausableObjectParticleSystem();

        private void OnEnable()
        {
            // This helper does not null-check its particle system, so targetParticleSystem must be
            // assigned before any pause event.
            m_pausableObjectParticleSystem.SetTargetParticleSystem(targetParticleSystem);
            m_pausableObjectParticleSystem.SubscribeToGamePauseEvent();
        }

        private void OnDisable()
        {
            m_pausableObjectParticleSystem.UnsubscribeFromGamePauseEvent();
        }
    }

    public class PausableSkeletonAnimation : MonoBehaviour
    {
        public SkeletonAnimation targetSkeletonAnimation;
        private PausableObjectAnimation m_pausableObjectAnimation = new PausableObjectAnimation();

        private void OnEnable()
        {
            m_pausableObjectAnimation.SetTargetAnimation(targetSkeletonAnimation);
            m_pausableObjectAnimation.SubscribeToGamePauseEvent();
        }

        private void OnDisable()
        {
            m_pausableObjectAnimation.UnsubscribeFromGamePauseEvent();
        }
    }
}
