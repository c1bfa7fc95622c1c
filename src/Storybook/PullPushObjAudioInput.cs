/*
 * Drives the scrape sound of a pull-push object: the sound starts and stops with the moving and
 * stationary configurations and, each frame while the body is not kinematic, a sound parameter
 * follows the body's speed.
 */
using UnityEngine;

namespace Storybook
{
    //--------------------------------------------------------------------------
    // PullPushObjAudioInput
    //--------------------------------------------------------------------------
    /// <summary>
    /// Class used to manage audio element of pull push object
    /// </summary>
    [System.Serializable]
    public class PullPushObjAudioInput
    {
        #region public methods        
        /// <summary>
        /// Must be called before Update, which reads the stored body.
        /// </summary>
        public void Init(Rigidbody2D rigidbody2D)
        {
            m_pullPushBody = rigidbody2D;
        }

        public void SetMovingConfiguration()
        {
            soundComponent.Play(scrape);
        }

        public void SetStationaryConfiguration()
        {
            soundComponent.Stop(scrape);
        }

        public void Update()
        {
            // A kinematic body is the stationary configuration, so the parameter keeps its last
            // value.
            if (m_pullPushBody.isKinematic)
            {
                return;
            }

            // Speed is clamped to 0..maxScrapeSpeed and divided by it to give 0..1; e.g. with a
            // maximum of 4, a speed of 2 gives 0.5 and a speed of 6 gives 1.
            float currentScrapeSpeed = Mathf.Clamp(Mathf.Abs(m_pullPushBody.velocity.magnitude), 0, maxScrapeSpeed);
            float scrapePercent = currentScrapeSpeed / maxScrapeSpeed;
            soundComponent.SetParameter(scrape, scrapeSpeedParameterId, scrapePercent);
        }

        #endregion

        #region members
        [SerializeField]
        SoundComponent soundComponent;
        [SerializeField]
        ObjectId scrape = new ObjectId("Scrape", ObjectId.Usage.Animator);
        [SerializeField]
        ObjectId scrapeSpeedParameterId = new ObjectId("ScrapeSpeedParameterId", ObjectId.Usage.Animator);
        [SerializeField]
        float maxScrapeSpeed;

        Rigidbody2D m_pullPushBody;
        #endregion

    }
}//end namespace
