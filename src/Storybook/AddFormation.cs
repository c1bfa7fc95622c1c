using UnityEngine;

namespace Storybook
{
    /// Adds a formation to the player
    public class AddFormation : MonoBehaviour
    {
        #region Fields

        /// Brigade SceneReference ID
        [Tooltip("Brigade SceneReference ID")]
        public ObjectId brigadeReferenceId;

        /// ID of the formation to add
        [Tooltip("Id of the formation to add")]
        public ObjectId formationId;

        #endregion

        #region Public methods
        /// Adds the formation by ID gets the brigade reference and adds the formation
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

            // Formations are added through the brigade's formation manager, not the brigade
            // itself.
            brigade.GetFormationManager().AddFormationById(formationId);
        }
        #endregion
    }
}
