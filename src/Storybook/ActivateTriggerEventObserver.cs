/*
 * A PlayMaker action that switches a Trigger's GameEventObserver on or off when its state is
 * entered, then finishes immediately. The target comes from the owner-default field. The observer
 * is fetched through GetGameEventObserver, and only when RefreshCache returns true.
 */
using HutongGames.PlayMaker;
using Storybook.Triggers.Base;
using Storybook.Utils;

namespace Storybook
{
    [ActionCategory("DTales/Trigger")]
    [Tooltip("Activate or deactivate a Trigger GameEventObserver")]
    public class ActivateTriggerEventObserver : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Trigger))]
        [Tooltip("The GameObject with the Trigger attached.")]
        public FsmOwnerDefault triggerGameObject;

        [Tooltip("If checked activate the GameEventObserver on enter.")]
        public FsmBool activateEventObserver;

        protected UnityEngine.GameObject m_chachedGO;
        protected Trigger m_targetComponent;

        /// <summary>
        /// Restores the inspector defaults: no target, and the flag false.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            triggerGameObject = null;
            activateEventObserver = false;
        }

        public override void OnEnter()
        {
            UpdateEventObserver(activateEventObserver.Value);
            // Finish is called right away, so this is a one-shot action with no per-frame work.
            Finish();
        }

        private void UpdateEventObserver(bool activate)
        {
            UnityEngine.GameObject go = base.Fsm.GetOwnerDefaultTarget(triggerGameObject);
            // The cache fields go by ref so RefreshCache can refresh the stored GameObject and
            // Trigger between entries.
            if (this.RefreshCache(go, ref m_chachedGO, ref m_targetComponent))
            {
                GameEventObserver.ActivateGameEventObserver(m_targetComponent.GetGameEventObserver(), activate);
            }
        }
    }
}
