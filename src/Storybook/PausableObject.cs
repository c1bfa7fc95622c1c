/*
 * Pause-aware helpers built on a base class that tracks the global pause flag from
 * GamePauseManager and calls an optional listener on each change. Each subclass overrides the
 * handler to freeze one target: a skeleton animation's time scale, an Animator's speed, a particle
 * system's playback, or a renderer's visibility. It saves the prior value on PAUSE and restores it
 * on UNPAUSE. Callers set the target first and then subscribe; unsubscribing drops the listener.
 */
using UnityEngine;

namespace Storybook
{
    public class PausableObject : IPausable
    {
        private ListenerMethod<GamePauseManager.GamePauseManagerState> m_onGamePauseEventMethod;
        private ListenerMethod m_onPauseEventMethod;

        private bool m_isPaused = false;

        public PausableObject()
        {
            // Created once, so the same listener object is passed to both subscribe and
            // unsubscribe.
            m_onGamePauseEventMethod = new ListenerMethod<GamePauseManager.GamePauseManagerState>(OnGamePauseManagerEvent);
        }

        public bool IsPaused
        {
            get { return m_isPaused; }
        }

        public void SubscribeToGamePauseEvent(ListenerMethod onPauseEvent = null)
        {
            // Replaces any previous listener; passing null subscribes with no listener.
            m_onPauseEventMethod = onPauseEvent;

            // With no GamePauseManager, nothing is subscribed and IsPaused keeps its current
            // value.
            if (GamePauseManager.Instance != null)
            {
                m_isPaused = GamePauseManager.Instance.IsPaused;
                GamePauseManager.Instance.SubscribeToGamePauseEvent(m_onGamePauseEventMethod);
            }
        }

        public void UnsubscribeFromGamePauseEvent()
        {
            m_onPauseEventMethod = null;

            if (GamePauseManager.Instance != null)
            {
                GamePauseManager.Instance.UnsubscribeFromGamePauseEvent(m_onGamePauseEventMethod);
            }
        }

        protected virtual void OnGamePauseManagerEvent(GamePauseManager.GamePauseManagerState state)
        {
            // The base sets IsPaused before calling the listener, and subclasses call the base
            // first, so both see the new value.
            m_isPaused = (state == GamePauseManager.GamePauseManagerState.PAUSE);

            if (m_onPauseEventMethod != null)
            {
                m_onPauseEventMethod.Invoke();
            }
        }
    }

    public class PausableObjectAnimation : PausableObject
    {
        private SkeletonAnimation m_targetAnimation;
        private float m_originalTimeScale = 1.0f;

        public void SetTargetAnimation(SkeletonAnimation animation)
        {
            m_targetAnimation = animation;
        }

        protected override void OnGamePauseManagerEvent(GamePauseManager.GamePauseManagerState state)
        {
            base.OnGamePauseManagerEvent(state);

            if (IsPaused)
            {
                if (m_targetAnimation != null)
                {
                    // The manager alternates PAUSE and UNPAUSE, so the value is saved from the
                    // running target: 1.5 is saved, 0 is applied, then 1.5 is restored. If the
                    // helper subscribed while already paused, the first UNPAUSE restores the
                    // default 1.
                    m_originalTimeScale = m_targetAnimation.timeScale;
                    m_targetAnimation.timeScale = 0.0f;
                }
            }
            else if (m_targetAnimation != null)
            {
                m_targetAnimation.timeScale = m_originalTimeScale;
            }
        }
    }

    public class PausableObjectAnimator : PausableObject
    {
        private Animator m_targetAnimator;
        private float m_originalAnimatorSpeed = 1.0f;

        public void SetTargetAnimator(Animator animator)
        {
            m_targetAnimator = animator;
        }

        protected override void OnGamePauseManagerEvent(GamePauseManager.GamePauseManagerState state)
        {
            base.OnGamePauseManagerEvent(state);

            if (IsPaused)
            {
                if (m_targetAnimator != null)
                {
                    // Same save, zero and restore pattern on Animator.speed, which defaults to 1.
                    m_originalAnimatorSpeed = m_targetAnimator.speed;
                    m_targetAnimator.speed = 0.0f;
                }
            }
            else
            {
                if (m_targetAnimator != null)
                {
                    m_targetAnimator.speed = m_originalAnimatorSpeed;
                }
            }
        }
    }

    public class PausableObjectParticleSystem : PausableObject
    {
        private ParticleSystem m_targetParticleSystem;
        private bool m_originallyPlaying = true;

        public void SetTargetParticleSystem(ParticleSystem particleSystem)
        {
            m_targetParticleSystem = particleSystem;
        }

        protected override void OnGamePauseManagerEvent(GamePauseManager.GamePauseManagerState state)
        {
            base.OnGamePauseManagerEvent(state);

            if (IsPaused)
            {
                // Only a system that was playing is paused, and only that system is played again
                // on UNPAUSE.
                m_originallyPlaying = m_targetParticleSystem.isPlaying;
                if (m_originallyPlaying)
                {
                    m_targetParticleSystem.Pause();
                }
            }
            else if (m_originallyPlaying)
            {
                m_targetParticleSystem.Play();
            }
        }
    }

    public class PausableObjectRenderer : PausableObject
    {
        private Renderer m_targetRenderer;
        private bool m_originalEnabled = true;

        public void SetTargetRenderer(Renderer renderer)
        {
            m_targetRenderer = renderer;
        }

        protected override void OnGamePauseManagerEvent(GamePauseManager.GamePauseManagerState state)
        {
            base.OnGamePauseManagerEvent(state);

            if (IsPaused)
            {
                if (m_targetRenderer != null)
                {
                    // Hides the renderer during a pause and then restores its earlier enabled
                    // flag, so a renderer hidden before the pause stays hidden.
                    m_originalEnabled = m_targetRenderer.enabled;
                    m_targetRenderer.enabled = false;
                }
            }
            else if (m_targetRenderer != null)
            {
                m_targetRenderer.enabled = m_originalEnabled;
            }
        }
    }
}
