/*
 * Hides the menu particles whenever the in-game menu page or the map page finishes its exit
 * animation.
 */
using Rewired;
using UnityEngine;

namespace Storybook
{
    public class DEBUG_ingamemenu_showhide : MonoBehaviour
    {
        #region Inspector
        [SerializeField]
        private ViewController m_inGameMenuPage = null;

        [SerializeField]
        private ViewController m_mapPage = null;

        [SerializeField]
        private GameObject m_menuParticles = null;
        #endregion
        
        private void Start()
        {
            // Removing before adding leaves one subscription per page even if the handler is
            // already attached, so DisableOnEnd runs once per exit.
            m_inGameMenuPage.OnExitAnimationDone -= DisableOnEnd;
            m_inGameMenuPage.OnExitAnimationDone += DisableOnEnd;

            m_mapPage.OnExitAnimationDone -= DisableOnEnd;
            m_mapPage.OnExitAnimationDone += DisableOnEnd;
        }

        private void DisableOnEnd()
        {
            if(m_menuParticles != null)
            {
                m_menuParticles.SetActive(false);
            }
        }
    }
}
