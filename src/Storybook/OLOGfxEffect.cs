/*
 * Drives an animator-based visual effect that starts after an optional delay, can follow a
 * position source, and switches its object off when the animator reaches its End state.
 * StartAnimation(delay) activates the object and marks it as playing. Update counts the delay
 * down, fires the On trigger when it expires, and clears the playing flag once End is reached;
 * Reset does the same clearing at once.
 */
using UnityEngine;

namespace Storybook
{
    public class OLOGfxEffect : MonoBehaviour
    {
        public Animator animator;
        public float minimalScale = 1.0f;
        public float maximalScale = 1.0f;

        private static ObjectId ON_TRIGGER = new ObjectId("On", ObjectId.Usage.Animator);
        private static ObjectId OFF_TRIGGER = new ObjectId("Off", ObjectId.Usage.Animator);
        private static ObjectId END_STATE = new ObjectId("End", ObjectId.Usage.Animator);
        private static ObjectId SPEED_MULTIPLIER = new ObjectId("SpeedMultiplier", ObjectId.Usage.Animator);

        private Renderer m_renderer;
        private float m_delayTimer;
        private IEffectUpdater m_effectUpdater;
        private bool m_isPlaying;

        public bool IsPlaying
        {
            get
            {
                return m_isPlaying;
            }
        }

        public void SetEffectUpdater(IEffectUpdater effectUpdater)
        {
            m_effectUpdater = effectUpdater;
        }

        public void StartAnimation(float delay)
        {
            // Clearing both triggers first keeps a trigger left over from an earlier run from
            // firing in the new one.
            animator.ResetTrigger(ON_TRIGGER);
            animator.ResetTrigger(OFF_TRIGGER);

            gameObject.SetActive(true);
            m_delayTimer = delay;
            if (m_delayTimer <= 0)
            {
                StartAnimation();
            }
            // IsPlaying turns true at once, even while the delay is still counting down.
            m_isPlaying = true;
        }

        public void StopAnimation()
        {
            animator.SetTrigger(OFF_TRIGGER);
        }

        public void SetSpeed(float speed)
        {
            animator.SetFloat(SPEED_MULTIPLIER, speed);
        }

        public void Show()
        {
            // Show and Hide change only the renderer; the animator, the delay and IsPlaying are
            // unaffected.
            m_renderer.enabled = true;
        }

        public void Hide()
        {
            m_renderer.enabled = false;
        }

        public void Reset()
        {
            animator.ResetTrigger(ON_TRIGGER);
            animator.ResetTrigger(OFF_TRIGGER);
            gameObject.SetActive(false);
            m_isPlaying = false;
        }

        private void Awake()
        {
            m_renderer = GetComponent<Renderer>();
        }

        private void Update()
        {
            if (m_effectUpdater != null)
            {
                // The position is pulled from the updater every frame before anything else, so the
                // effect follows its source during the delay as well.
                transform.position = m_effectUpdater.GetPosition();
            }
            if (m_delayTimer > 0)
            {
                m_delayTimer -= Time.deltaTime;
                if (m_delayTimer <= 0)
                {
                    StartAnimation();
                }
            }
            if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == END_STATE)
            {
                animator.ResetTrigger(ON_TRIGGER);
                animator.ResetTrigger(OFF_TRIGGER);
                gameObject.SetActive(false);
                m_isPlaying = false;
            }
        }

        private void StartAnimation()
        {
            animator.SetTrigger(ON_TRIGGER);
        }
    }
}
