using UnityEngine;

namespace Storybook
{
    /// Add the character to the brigade for the battle
    public class AddCharacterToBrigade : MonoBehaviour
    {
        #region Fields

        /// Brigade SceneReference ID
        [Tooltip("Brigade SceneReference ID")]
        public ObjectId brigadeReferenceId;

        /// ID of the character to add
        [Tooltip("Id of the character to add")]
        public ObjectId characterId;

        #endregion

        #region Public methods
        /// Gets the brigade reference and adds the character by ID
        public void ExecuteAction()
        {
            // Fails with a logged error instead of an exception if the brigade isn't registered.
            GameObject brigadeGO = SceneReferenceSystem.Instance.Get(brigadeReferenceId);
            if (brigadeGO == null)
            {
                Debug.LogError("Unable to get reference to Brigade");
                return;
            }

            Brigade brigade = brigadeGO.GetComponent<Brigade>();
            if (brigade == null)
            {
                Debug.LogError("Unable to get Brigade component");
                return;
            }

            // Both flags are passed as true for this action.
            brigade.AddCharacterById(characterId, true, true);
        }
        #endregion
    }
}
