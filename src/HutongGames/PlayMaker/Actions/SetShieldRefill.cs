/*
 * Sets a ShieldCoordinator's IsRefilling flag from refilling once on state entry. The coordinator
 * is resolved and kept through RefreshCache in m_chachedShieldCoordinatorGO and
 * m_shieldCoordinator. When the lookup fails nothing is written, but the action still finishes.
 */
using UnityEngine;
using Storybook;
using Storybook.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Enemies")]
    [Tooltip("Set the refill state of a shield.")]
    public class SetShieldRefill : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(ShieldCoordinator))]
        [Tooltip("The GameObject with the ShieldCoordinator attached.")]
        public FsmOwnerDefault shieldCoordinatorGameObject;

        /// <summary>
        /// Written straight to IsRefilling on entry; Reset makes it false.
        /// </summary>
        [Tooltip("If checked set the invulnerable state.")]
        public FsmBool refilling;

        protected ShieldCoordinator m_shieldCoordinator;
        protected GameObject m_chachedShieldCoordinatorGO;

        public override void Reset()
        {
            base.Reset();
            shieldCoordinatorGameObject = null;
            refilling = false;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(shieldCoordinatorGameObject);

            if (this.RefreshCache<ShieldCoordinator>(go, ref m_chachedShieldCoordinatorGO, ref m_shieldCoordinator))
            {
                m_shieldCoordinator.IsRefilling = refilling.Value;
            }
            Finish();
        }
    }
}
