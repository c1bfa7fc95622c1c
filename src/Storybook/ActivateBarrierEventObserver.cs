using HutongGames.PlayMaker;
using Storybook.Utils;
using UnityEngine;

namespace Storybook
{
    /// ActivateBarrierEventObsever is used to activate or deactivate a barrier's event observer
    [ActionCategory("PrileRel/Barrier")]
    [HutongGames.PlayMaker.Tooltip("Activate or deactivate a Barrier GameEventObserver")]
    public class ActivateBarrierEventObserver : FsmStateAction
    {
        #region Fields
        /// The game object that contains the barrier component
        [RequiredField]
        [CheckForComponent(typeof(Barrier))]
        [HutongGames.PlayMaker.Tooltip("The GameObject with the Barrier attached.")]
        public FsmOwnerDefault barrierGameObject;

        /// The bool that defines if the event observer gonna be activated or not
        [HutongGames.PlayMaker.Tooltip("If checked activate the GameEventObserver on enter.")]
        public FsmBool activateEventObserver;

        #region Private Variables
        /// Cached barrier
        protected GameObject m_chachedBarrierGO;
        protected Barrier m_barrierComponent;
        #endregion
        #endregion

        #region Overrides from FsmStateAction
        /// <summary>
        /// Sets inspector defaults: owner target, with the observer off.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            barrierGameObject = null;
            activateEventObserver = false;
        }

        public override void OnEnter()
        {
            UpdateBarrierEventObserver(activateEventObserver.Value);
            // Finish right after applying, so the action takes one frame of the state and needs no
            // update.
            Finish();
        }
        #endregion

        #region Private methods
        /// Updates the Barrier event observer on or off
        private void UpdateBarrierEventObserver(bool activate)
        {
            // Resolves the owner default, so an unset target means the FSM's own GameObject.
            GameObject barrierGameObject = Fsm.GetOwnerDefaultTarget(this.barrierGameObject);

            // Check if we can get the component
            if (this.RefreshCache<Barrier>(barrierGameObject, ref m_chachedBarrierGO, ref m_barrierComponent))
            {
                // RefreshCache only fetches the Barrier again when the target GameObject changes.
                GameEventObserver.ActivateGameEventObserver(m_barrierComponent.GameObserver, activate);
            }
        }
        #endregion
    }
    }
