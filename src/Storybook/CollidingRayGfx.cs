/*
 * Drives the animated visuals of a CollidingRay. It scales the ray sprite to the ray's current
 * length and places the impact animator at the ray's end point each frame. The CollidingRay
 * registers itself through SetCollidingRay before it calls ShowCollidingRay or HideCollidingRay.
 * Hiding starts a countdown of deactivateDuration; the component disables itself when it ends, and
 * tracking stops during that time so the exit animations play in place.
 */
using UnityEngine;

namespace Storybook
{
    public class CollidingRayGfx : MonoBehaviour
    {
        [Header("General")]
        public Animator collidingRayAnimator;
        public Animator impactRayAnimator;
        [Tooltip("The maximum extension in world unit of the fountain trap when the scale is 1")]
        public float worldUnitAtUnitScale;

        [Header("Animation parameter")]
        public float deactivateDuration;
        public ObjectId activateParameter;

        private CollidingRay m_collidingRay;
        private Vector2 m_gfxScale;
        private float m_deactivateTimer;
		private PausableObjectAnimator m_pausableCollidingRay = new PausableObjectAnimator();
        private PausableObjectAnimator m_pausableImpactRay = new PausableObjectAnimator();

        public void SetCollidingRay(CollidingRay collidingRay)
        {
            m_collidingRay = collidingRay;
        }

        public void ShowCollidingRay()
        {
            // A negative timer selects the tracking branch in Update.
            m_deactivateTimer = -1;
            SetGfxRayLenght(m_collidingRay.GetRayLenght());
            SetImpactPosition();
            collidingRayAnimator.SetBool(activateParameter.Id, true);
            impactRayAnimator.SetBool(activateParameter.Id, true);
            // Enabling subscribes both animators to pause events through OnEnable.
            enabled = true;
        }

        public void HideCollidingRay()
        {
            // With a deactivateDuration of zero or less, the timer never counts down, so Update
            // keeps tracking and the component stays enabled.
            m_deactivateTimer = deactivateDuration;
            collidingRayAnimator.SetBool(activateParameter.Id, false);
            impactRayAnimator.SetBool(activateParameter.Id, false);
        }

        private void Awake()
        {
			enabled = false;
			m_pausableCollidingRay.SetTargetAnimator(collidingRayAnimator);
			m_pausableImpactRay.SetTargetAnimator(impactRayAnimator);
		}

		private void OnEnable()
		{
			m_pausableCollidingRay.SubscribeToGamePauseEvent();
            m_pausableImpactRay.SubscribeToGamePauseEvent();
		}

		private void OnDisable()
		{
			m_pausableCollidingRay.UnsubscribeFromGamePauseEvent();
			m_pausableImpactRay.UnsubscribeFromGamePauseEvent();
		}

        private void Update()
        {
			// Both animators share one pause state, so only the first is checked.
			if (m_pausableCollidingRay.IsPaused)
			{
				return;
			}

			if (m_deactivateTimer > 0)
            {
                m_deactivateTimer -= Time.deltaTime;
                // The component disables itself once the countdown crosses zero.
                if(m_deactivateTimer <= 0)
                {
                    enabled = false;
                }
            }else
            {
                SetGfxRayLenght(m_collidingRay.GetRayLenght());
                SetImpactPosition();
            }
        }

        private void SetImpactPosition()
        {
            impactRayAnimator.transform.position = m_collidingRay.GetRayEndPoint();
        }

        private void SetGfxRayLenght(float lenght)
        {
            // Converts world length into sprite scale. For example, a length of 6 with
            // worldUnitAtUnitScale 2 gives 3.
            m_gfxScale.Set(0, lenght / worldUnitAtUnitScale);
            m_gfxScale = m_collidingRay.transform.rotation * m_gfxScale;
            // Removing the ray transform's rotation and scale keeps the sprite's world length
            // matching the ray's length.
            m_gfxScale = m_collidingRay.transform.InverseTransformVector(m_gfxScale);
            float scale = m_gfxScale.magnitude;
            m_gfxScale = collidingRayAnimator.transform.localScale;
            // Only the y scale follows the ray; the sprite's x scale is kept.
            m_gfxScale.Set(m_gfxScale.x, scale);
            collidingRayAnimator.transform.localScale = m_gfxScale;
        }
    }
}
