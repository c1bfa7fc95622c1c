/*
 * Controls the visual effects of a pull-push object: a hooking effect placed at the body's centre
 * of mass when movement starts, and a scrape effect that runs while the body moves sideways and
 * stops once it has stayed slow for a set time.
 */
using UnityEngine;

namespace Storybook
{
    //--------------------------------------------------------------------------
    // PullPushObjEffectInput
    //--------------------------------------------------------------------------
    /// <summary>
    /// Class used to manage VFX input
    /// </summary>
    [System.Serializable]
    public class PullPushObjEffectInput
    {
        #region public methods        
        public void Init(Rigidbody2D rigidbody2D)
        {
            m_pullPushBody = rigidbody2D;
        }

        public void SetMovingConfiguration()
        {
            // Placed at the world centre of mass so the effect appears at the body's current
            // location, then started from time zero.
            hookingEffect.transform.position = m_pullPushBody.worldCenterOfMass;
            hookingEffect.StartAnimation(0f);
        }

        public void SetStationaryConfiguration()
        {
            if (scrapeEffect.IsPlaying)
            {
                scrapeEffect.StopAnimation();
            }
        }

        public void Update()
        {
            if (m_pullPushBody.isKinematic)
            {
                return;
            }

            float xSpeed = Mathf.Abs(m_pullPushBody.velocity.x);
            // Only horizontal speed counts and it must be strictly above stopThreshold; any such
            // frame resets the stop timer.
            if (xSpeed - stopThreshold > 0)
            {
                if (!scrapeEffect.IsPlaying)
                {
                    scrapeEffect.StartAnimation(0f);
                }
                m_stopTimer = 0;
            }
            else
            {
                // The effect stops once the speed stays at or below the threshold for stopTime
                // seconds in a row; e.g. with stopTime 0.5, slow spells shorter than half a second
                // keep it playing.
                m_stopTimer +=  Time.deltaTime;
                if (m_stopTimer >= stopTime && scrapeEffect.IsPlaying)
                {
                    scrapeEffect.StopAnimation();
                }
            }

           
        }

        #endregion

        #region members
        [SerializeField]
        SimpleGfxEffect hookingEffect;
        [SerializeField]
        OLOGfxEffect scrapeEffect;
        [SerializeField]
        float stopThreshold;
        [SerializeField]
        float stopTime;
        Rigidbody2D m_pullPushBody;
        float m_stopTimer;
        #endregion
    }
}//end namespace
