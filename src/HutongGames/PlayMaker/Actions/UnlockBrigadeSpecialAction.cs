/*
 * Locks or unlocks a brigade special, picked by the specialName string, through
 * Brigade.SpecialManager each time the state is entered, then finishes.
 */
using Storybook;
using Storybook.Simple;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("DTales/Special")]
    [Tooltip("Unlock/lock brigade specials")]
    public class UnlockBrigadeSpecialAction : FsmStateAction
    {
        [RequiredField]
        [Tooltip ("Id of the special to unlock/lock")]
        public FsmString specialName;

        [Tooltip ("If true the special will be unlocked otherwise will be locked")]
        public FsmBool unlock = true;

        /// <summary>
        /// One ObjectId is reused across entries, and OnEnter sets its id from the variable's
        /// current value before each call.
        /// </summary>
        private ObjectId m_specialId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        public override void Reset()
        {
            unlock = true;
            specialName = string.Empty;
        }

        public override void OnEnter()
        {
            m_specialId.SetId(specialName.Value);

            // The unlock flag is read on each entry, so the same action can lock or unlock
            // depending on the variable at that moment.
            if (unlock.Value == true)
            {
                Brigade.SpecialManager.UnlockSpecialById(m_specialId, true);
            }
            else
            {
                Brigade.SpecialManager.LockSpecialById(m_specialId);
            }

            Finish();
        }
    }
}
