/*
 * A PlayMaker action that switches the GameEventObserver of a Trap on or off when its state is
 * entered, then finishes at once. The target is resolved from the owner-default field. The
 * observer is changed only when RefreshCache returns true.
 */
using HutongGames.PlayMaker;
using Storybook.Utils;

namespace Storybook
{
    [ActionCategory("DTales/Traps")]
    [Tooltip("Activate or deactivate a Trap GameEventObserver")]
    public class ActivateTrapEventObserver : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Trap))]
        [Tooltip("The GameObject with the Trap attached.")]
        public FsmOwnerDefault trapGameObject;

        [Tooltip("If checked activate the GameEventObserver on enter.")]
        public FsmBool activateEventObserver;

        protected UnityEngine.GameObject m_chachedGO;
        protected Trap m_targetComponent;

        /// <summary>
        /// Restores the inspector defaults: no target, and deactivate on enter.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            trapGameObject = null;
            activateEventObserver = false;
        }

        public override void OnEnter()
        {
            UpdateEventObserver(activateEventObserver.Value);
            // Finish runs right after the single update, so nothing happens on later frames.
            Finish();
        }

        private void UpdateEventObserver(bool activate)
        {
            UnityEngine.GameObject go = base.Fsm.GetOwnerDefaultTarget(trapGameObject);
            // The cache fields are passed by ref so RefreshCache can replace them when the
            // resolved GameObject changes.
            if (this.RefreshCache(go, ref m_chachedGO, ref m_targetComponent))
            {
                GameEventObserver.ActivateGameEventObserver(m_targetComponent.GameObserver, activate);
            }
        }
    }
}
