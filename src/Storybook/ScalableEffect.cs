/*
 * Makes a looping Spine animation follow a GameObject and stretch to fit that object's 2D
 * collider. SetupEffect records the collider's scaled size and offset; enabling the GameObject
 * then rescales the renderer to that size and starts the loop, while LateUpdate keeps the effect
 * on the followed object. FadeOut hands the material to a tint effect whose completion callback,
 * like Reset, stops the animation, deactivates the GameObject and forgets the collider, so
 * SetupEffect must be called again before the next enable.
 */
using UnityEngine;

namespace Storybook
{
    public class ScalableEffect : MonoBehaviour
    {
        public int depthOfSpawn;
        public bool preserveAspectRatio;
        [Header("Fade Out")]
        public TintEffect tintEffect;
        public MaterialProperties materialProperties;

        private SkeletonAnimation mSkeletonAnimation;
        private MeshRenderer mRenderer;
		private SkeletonRenderer mSkeletonRenderer;
        private Spine.Skeleton mSkeleton;
        private string mAnimationName;
        private GameObject m_GOToFollow;
        private BoxCollider2D m_associatedBoxCollider2D;
        private CapsuleCollider2D m_associatedCapsuleCollider2D;
        private float m_colliderSizeX;
        private float m_colliderSizeY;
        private Vector2 m_newLocalScale = Vector2.zero;
        private Vector2 m_positionOffset;
        private bool m_isPlaying;
        private bool m_fadeOutStarted;
        private ListenerMethod m_fadeOutEndMethod;

        public bool IsPlaying { get { return m_isPlaying; } }
        public bool FadeOutStarted { get { return m_fadeOutStarted; } }

        /// <summary>
        /// A missing component disables this behaviour and returns early; a missing animation name
        /// is only logged.
        /// </summary>
        public void Awake()
        {
            mSkeletonAnimation = GetComponent<SkeletonAnimation>();
            if (!mSkeletonAnimation)
            {
                Debug.LogError("ScalingEffect, cannot get SkeletonAnimation");
                enabled = false;
                return;
            }
            mRenderer = GetComponent<MeshRenderer>();
            if (!mRenderer)
            {
                Debug.LogError("ScalingEffect, cannot get Renderer");
                enabled = false;
                return;
            }
			mSkeletonRenderer = GetComponent<SkeletonRenderer>();
			if (!mSkeletonRenderer)
			{
				Debug.LogError("ScalingEffect, cannot get SkeletonRenderer");
				enabled = false;
				return;
			}
            if (string.IsNullOrEmpty(mSkeletonAnimation.AnimationName))
            {
                Debug.LogError("mSkeletonAnimation.AnimationName is NullOrEmpty!");
            }
            if(tintEffect)
            {
                // The tint effect stays off until FadeOut configures it.
                tintEffect.enabled = false;
            }
				
			mSkeleton = mSkeletonRenderer.skeleton;
            mAnimationName = mSkeletonAnimation.AnimationName;
		}

        private void Start()
        {
            // The fade-end callback wrapper is created once and reused for every fade.
            m_fadeOutEndMethod = new ListenerMethod(FadeOutEnd);
        }
        public void SetupEffect(GameObject associatedGO, Vector2 positionOffset)
        {
            m_GOToFollow = associatedGO;
            // A box collider is preferred; the capsule is looked up only when there is no box.
            m_associatedBoxCollider2D = associatedGO.GetComponent<BoxCollider2D>();

            if (m_associatedBoxCollider2D == null)
            {
                m_associatedCapsuleCollider2D = associatedGO.GetComponent<CapsuleCollider2D>();
                if(m_associatedCapsuleCollider2D == null)
                {
                    Debug.LogError("No BoxCollider2D or CapsuleCollider2D found");
                    // With neither collider, both references are now null, so OnEnable will not
                    // start the animation.
                    return;
                }
                // Size and offset are multiplied by the collider's own local scale only, so any
                // parent scaling is left out.
                m_colliderSizeX = m_associatedCapsuleCollider2D.size.x * m_associatedCapsuleCollider2D.transform.localScale.x;
                m_colliderSizeY = m_associatedCapsuleCollider2D.size.y * m_associatedCapsuleCollider2D.transform.localScale.y;
                m_positionOffset = new Vector2(m_associatedCapsuleCollider2D.offset.x * m_associatedCapsuleCollider2D.transform.localScale.x, m_associatedCapsuleCollider2D.offset.y * m_associatedCapsuleCollider2D.transform.localScale.y);
            }
            else
            {
                m_colliderSizeX = m_associatedBoxCollider2D.size.x * m_associatedBoxCollider2D.transform.localScale.x;
                m_colliderSizeY = m_associatedBoxCollider2D.size.y * m_associatedBoxCollider2D.transform.localScale.y;
                m_positionOffset = new Vector2(m_associatedBoxCollider2D.offset.x * m_associatedBoxCollider2D.transform.localScale.x, m_associatedBoxCollider2D.offset.y * m_associatedBoxCollider2D.transform.localScale.y);
            }
            // The caller's offset is added on top of the collider's scaled offset.
            m_positionOffset += positionOffset;
        }

        public void FadeOut()
        {
            tintEffect.ConfigureAndStart(materialProperties, m_fadeOutEndMethod);
            m_fadeOutStarted = true;
        }

        public void Reset()
        {
            FadeOutEnd();  
        }

        public void LateUpdate()
        {
            if (m_GOToFollow != null)
            {
                transform.position = m_GOToFollow.transform.position;
                // Casting to Vector2 drops z, so the effect is placed at z = 0.
                transform.position = (Vector2)transform.position + m_positionOffset;
            }
        }

        /// <summary>
        /// Each factor is the target size divided by the current rendered bounds, applied to the
        /// current local scale. Example: bounds 2 by 3 at scale 1 with target 4 by 3 give factors 2
        /// and 1; without aspect preservation the scale becomes (2,1), with it the larger factor
        /// wins and both axes become 2.
        /// </summary>
        public void RescaleEffect(float sizeX, float sizeY)
        {
            float estimatedsizeX = sizeX / mRenderer.bounds.size.x;
            float estimatedsizeY = sizeY / mRenderer.bounds.size.y;

            if (preserveAspectRatio)
            {
                if (estimatedsizeX > estimatedsizeY)
                {
                    m_newLocalScale.x = m_newLocalScale.y = estimatedsizeX * transform.localScale.x;
                }
                else
                {
                    m_newLocalScale.x = m_newLocalScale.y = estimatedsizeY * transform.localScale.y;
                }
            }
            else
            {
                m_newLocalScale.x = estimatedsizeX * transform.localScale.x;
                m_newLocalScale.y = estimatedsizeY * transform.localScale.y;
            }
            transform.localScale = m_newLocalScale;
        }
        /// <summary>
        /// Only an effect prepared by SetupEffect and not yet stopped rescales and starts; the
        /// collider references act as that flag.
        /// </summary>
        public void OnEnable()
        {
            if (m_associatedBoxCollider2D != null || m_associatedCapsuleCollider2D != null)
            {
                RescaleEffect(m_colliderSizeX, m_colliderSizeY);
                StartAnimation();
            }
        }

        private void StartAnimation()
        {
            mSkeletonAnimation.enabled = true;
            mRenderer.sortingOrder = depthOfSpawn;
            // Resetting to the setup pose before SetAnimation makes a reused effect restart its
            // loop from a clean pose.
            mSkeleton.SetToSetupPose();
            mSkeletonAnimation.state.SetAnimation(0, mAnimationName, true);
            m_isPlaying = true;
        }

        /// <summary>
        /// Clearing the collider references means a later enable does nothing until SetupEffect
        /// runs again.
        /// </summary>
        private void StopAnimation()
        {
            gameObject.SetActive(false);
            m_associatedBoxCollider2D = null;
            m_associatedCapsuleCollider2D = null;
            m_isPlaying = false;
        }

        /// <summary>
        /// Shared end path for both a completed fade and Reset.
        /// </summary>
        private void FadeOutEnd()
        {
            if (tintEffect)
            {
                tintEffect.StopAndClear();
                tintEffect.enabled = false;
            }
            m_fadeOutStarted = false;
            StopAnimation();
        }
    }

}
