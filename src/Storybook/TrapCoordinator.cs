/*
 * Switches the attack technique of every listed trap from an event. It reads an ObjectId from the
 * event parameters under parameterObjectdId and picks the first technique in the list with that
 * tecniqueId. Techniques are initialized in Awake, since Trap.OverwriteAttackTechnique does not
 * initialize them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class TrapCoordinator : MonoBehaviour
    {
        #region properties
        public List<Trap> trapList;
        public List<TrapTechnique> trapAttackTechniqueList;
        public ObjectId parameterObjectdId;
        #endregion

        #region MonoBehaviour methods
        private void Awake()
        {
            for (int i = 0; i < trapAttackTechniqueList.Count; i++)
            {
                trapAttackTechniqueList[i].InitAttackTechnique();
            }
        }
        #endregion

        public void SetTrapsAttackTechnique(EventParameters newTechniqueParam)
        {
            ObjectId newTechniqueId = newTechniqueParam.GetObjectIdParameter(parameterObjectdId);

            // If no technique matches, Find returns null and null is handed to every trap.
            TrapTechnique overwriteTrapAttackTechnique = trapAttackTechniqueList.Find((trapAttackTechniqueList) => { return trapAttackTechniqueList.tecniqueId == newTechniqueId; });

            for (int i = 0; i < trapList.Count; i++)
            {
                trapList[i].OverwriteAttackTechnique(overwriteTrapAttackTechnique);
            }
        }
    }
}
