/*
 * Plays a Spine animation once, optionally after a delay, and deactivates its GameObject when the
 * animation ends. StartAnimation(delay) activates the object and either starts immediately or lets
 * Update count the delay down. While the animation runs it is subscribed to the game pause event,
 * so pausing sets the animation time scale to zero and unpausing restores it. An optional
 * IEffectUpdater supplies the position on every unpaused frame.
 */
using UnityEngine;

namespace Storybook
{
    public class SimpleGfxEffect : MonoBehaviour
    {
        public SkeletonRenderer target;
        public int depthOfSpawn;

        public float minimalScale = 1.0f;
        public float maximalScale = 1.0f;

        private MeshRenderer mRenderer;
        private Spine.Skeleton mSkeleton;
        private SkeletonAnimation mSkeletonAnimation;
        private string mAnimationName;
        private float mInitialDelay;
        private float mCurrentDelay;
        private IEffectUpdater m_effectUpdater;
        private PausableObject m_pauseableObject = new PausableObject();
        private ListenerMethod m_onPauseEventMethod;
        private float m_originalTimeScale = 1f;

        public void SetEffectUpdater(IEffectUpdater effectUpdater)
        {
            m_effectUpdater = effectUpdater;
        }

        void Awake()
        {
            m_onPauseEventMethod = new ListenerMethod(OnPauseEvent);

            mSkeletonAnimation = GetComponent<SkeletonAnimation>();
            if (!mSkeletonAnimation)
            {
                Debug.LogError("SimpleAnimationEffect, cannot get SkeletonAnimation");
                enabled = false;
                return;
            }
            mRenderer = GetComponent<MeshRenderer>();
            if (!mRenderer)
            {
                Debug.LogError("SimpleAnimationEffect, cannot get Renderer");
                enabled = false;
                return;
            }
            if (target == null)
            {
                Debug.LogError("SkeletonRenderer target is null!");
                enabled = false;
                return;
            }
            if (string.IsNullOrEmpty(mSkeletonAnimation.AnimationName))
            {
                Debug.LogError("mSkeletonAnimation.AnimationName is NullOrEmpty!");                
            }

            // The skeleton reset on each start comes from the target renderer, while the animation
            // name comes from this object's SkeletonAnimation.
            mSkeleton = target.skeleton;
            mAnimationName = mSkeletonAnimation.AnimationName;
        }

        void Update()
        {
            if (m_pauseableObject.IsPaused)
                return;

            if (m_effectUpdater != null)
                transform.position = m_effectUpdater.GetPosition();

            // The countdown runs only for a positive delay. Example: a delay of 0.5 with 0.2 s
            // frames leaves 0.3, then 0.1, then -0.1, so the animation starts on the third frame.
            if (mInitialDelay > 0 && mCurrentDelay > 0)
            {
                mCurrentDelay -= Time.deltaTime;
                if (mCurrentDelay <= 0f)
                {
                    StartAnimation();
                }
            }
        }

        public void StartAnimation(float delay)
        {
            gameObject.SetActive(true);
            mInitialDelay = delay;
            mCurrentDelay = mInitialDelay;
            if (mInitialDelay <= 0f)
            {
                StartAnimation();
            }
            else
            {
                // The animation stays disabled during the delay so nothing appears early.
                mSkeletonAnimation.enabled = false;
            }
        }

        private void StartAnimation()
        {
            m_pauseableObject.SubscribeToGamePauseEvent(m_onPauseEventMethod);
            mSkeletonAnimation.enabled = true;
            mRenderer.sortingOrder = depthOfSpawn;
            mSkeleton.SetToSetupPose();
            // Non-looping, so the End event fires and StopAnimation deactivates the object.
            mSkeletonAnimation.state.SetAnimation(0, mAnimationName, false);
            // Each start adds this handler once and StopAnimation removes it, so handlers do not
            // pile up across reuses.
            mSkeletonAnimation.state.End += StopAnimation;
        }

        private void StopAnimation(Spine.AnimationState state, int trackIndex)
        {
            m_pauseableObject.UnsubscribeFromGamePauseEvent();
            mSkeletonAnimation.state.End -= StopAnimation;
            gameObject.SetActive(false);
        }

        private void OnPauseEvent()
        {
            if (m_pauseableObject.IsPaused)
            {
                // The current time scale is saved so that unpausing restores it rather than
                // resetting it to 1.
                m_originalTimeScale = mSkeletonAnimation.timeScale;
                mSkeletonAnimation.timeScale = 0f;
            }
            else
            {
                mSkeletonAnimation.timeScale = m_originalTimeScale;
            }
        }
    }
}
