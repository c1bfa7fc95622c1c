/*
 * A PlayMaker action that switches the GameEventObserver of a SwingTrap on or off when its state
 * is entered, then finishes at once. It finds the target from the owner-default field. It touches
 * the observer only when RefreshCache reports a usable SwingTrap.
 */
using HutongGames.PlayMaker;
using Storybook.Utils;

namespace Storybook
{
    [ActionCategory("DTales/Traps")]
    [Tooltip("Activate or deactivate a SwingTrap GameEventObserver")]
    public class ActivateSwingTrapEventObserver : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(SwingTrap))]
        [Tooltip("The GameObject with the SwingTrap attached.")]
        public FsmOwnerDefault swingTrapGameObject;

        [Tooltip("If checked activate the GameEventObserver on enter.")]
        public FsmBool activateEventObserver;

        protected UnityEngine.GameObject m_chachedGO;
        protected SwingTrap m_targetComponent;

        /// <summary>
        /// Restores the inspector defaults: no target, and the observer flag off.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            swingTrapGameObject = null;
            activateEventObserver = false;
        }

        public override void OnEnter()
        {
            UpdateEventObserver(activateEventObserver.Value);
            // Finish is called straight after the single update, so the action never runs per
            // frame.
            Finish();
        }

        private void UpdateEventObserver(bool activate)
        {
            UnityEngine.GameObject go = base.Fsm.GetOwnerDefaultTarget(swingTrapGameObject);
            // The cached object and component are passed by ref, so RefreshCache can keep them up
            // to date across entries of the state.
            if (this.RefreshCache(go, ref m_chachedGO, ref m_targetComponent))
            {
                GameEventObserver.ActivateGameEventObserver(m_targetComponent.GameObserver, activate);
            }
        }
    }
}
