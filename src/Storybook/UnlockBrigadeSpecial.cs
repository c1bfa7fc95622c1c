/*
 * Unlocks or locks one special through the manager when ExecuteAction runs, depending on the
 * unlock flag.
 */
using UnityEngine;

namespace Storybook
{
    public class UnlockBrigadeSpecial : MonoBehaviour
    {
        [Tooltip("Id of the special to unlock/lock")]
        public ObjectId specialId = new ObjectId("Special Id", ObjectId.Usage.Animator);

        [Tooltip("If true the special will be unlocked otherwise will be locked")]
        public bool unlock = true;

        public void ExecuteAction()
        {
            SpecialManager specialManager = Brigade.SpecialManager;

            // Unlocking asks for an item-state notification; locking sends none and leaves
            // checkpoint tracking as it is.
            if (unlock) specialManager.UnlockSpecialById(specialId, true);
            else specialManager.LockSpecialById(specialId);
        }
    }
}
