using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Which credits the in-game credits page shows; set at run time by the game flow.
    /// </summary>
    [CreateAssetMenu(fileName = "InGameCreditsDB", menuName = "GameDB/InGameCredits", order = 3)]
    public class InGameCreditsDB : ScriptableObject
    {
        [SerializeField]
        private InGameCreditsType m_inGameCreditsType = InGameCreditsType.REAL;

        public InGameCreditsType InGameCreditsType
        {
            get { return m_inGameCreditsType; }
            set { m_inGameCreditsType = value; }
        }
    }
}
