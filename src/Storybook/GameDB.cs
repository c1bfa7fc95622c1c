using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// The game's database: the configuration assets that gameplay, input and audio read at run
    /// time. The first GameDB asset that loads becomes the Instance.
    /// </summary>
    [CreateAssetMenu(fileName = "GameDB", menuName = "GameDB/GameDB", order = 0)]
    public class GameDB : ScriptableObject
    {
        private static GameDB s_instance = null;

        public LayerGroupDB layerGroup;

        public GameConstantsDB gameConstants;

        public InGameCreditsDB inGameCredits;

        public FormationAudioMappingDB formationAudioMapping;

        [SerializeField]
        private InputConfig m_inputConfig;

        [SerializeField]
        private InputDevice m_inputDevice;

        /// <summary>
        /// Null until a GameDB asset has loaded.
        /// </summary>
        public static GameDB Instance
        {
            get { return s_instance; }
        }

        public InputConfig InputConfig
        {
            get { return m_inputConfig; }
        }

        public InputDevice InputDevice
        {
            get { return m_inputDevice; }
        }

        private void OnEnable()
        {
            // A later asset does not replace the loaded one; a destroyed one counts as null.
            if (s_instance == null)
            {
                s_instance = this;
            }
        }

        private void OnDisable()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
