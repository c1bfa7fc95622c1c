using UnityEngine;
using System.Linq;

namespace Storybook
{
    /// <summary>
    /// To be set into shurikens. It contains a reference to the brigade that launched the shurikens
    /// The reference is used from traps that triggers the shurikens for adding the points (when needed against some enemies)
    /// </summary>
    public class FormationReference : MonoBehaviour
    {
        /// <summary>
        /// Set by the launcher; it stays null until SetBrigade is called.
        /// </summary>
        Brigade m_brigade;

        public void SetBrigade(Brigade br)
        {
            m_brigade = br;
        }

        public Brigade GetBrigade()
        {
            return m_brigade;
        }
    }

}
