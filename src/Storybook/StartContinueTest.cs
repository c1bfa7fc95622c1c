using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// On the first frame that either flag is set, loads a scene and disables itself so the load is
    /// requested only once.
    /// </summary>
    public class StartContinueTest : MonoBehaviour
    {
        /// <summary>
        /// Set this flag to continue the game using a savegame previously loaded
        /// </summary>
        [Header("Continue")]
        [Tooltip("Set this flag to continue the game using a savegame previously loaded")]
        public bool continueFlag;

        /// <summary>
        /// Set this flag to start a new game
        /// </summary>
        [Header("Start New")]
        [Tooltip("Set this flag to start a new game")]
        public bool startLevel;

        /// <summary>
        /// Name of the first scene to load
        /// </summary>
        [Tooltip("Name of the first scene to load")]
        public string firstLevelName;

        void Update()
        {
            if (continueFlag)
            {
                var startScene = FormationStartPointSystem.Instance.GetStartScene();
                LevelSystem.Instance.SceneToLoad = startScene;
                LevelSystem.Instance.DoLoadAsync();
                // If both flags are set in the same frame, the start-new block still runs after
                // this one and overwrites the scene to load.
                enabled = false;
            }

            if (startLevel)
            {
                LevelSystem.Instance.SceneToLoad = firstLevelName;
                LevelSystem.Instance.DoLoadAsync();
                enabled = false;
            }
        }
    }
}
