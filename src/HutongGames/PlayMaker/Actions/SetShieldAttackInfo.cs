/*
 * Sets up a shield's received attack once on entry. It resolves the ShieldCoordinator through
 * RefreshCache, marks its ReceivedAttackInfo valid and stores damage as the damage amount. It
 * finishes whether or not the lookup succeeded.
 */
using UnityEngine;
using Storybook;
using Storybook.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Enemies")]
    [Tooltip("Set the AttackInfo of a shield.")]
    public class SetShieldAttackInfo : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(ShieldCoordinator))]
        [Tooltip("The GameObject with the ShieldCoordinator attached.")]
        public FsmOwnerDefault shieldCoordinatorGameObject;

        [Tooltip("The damage amount.")]
        public FsmFloat damage;

        protected ShieldCoordinator m_shieldCoordinator;
        protected GameObject m_chachedShieldCoordinatorGO;

        public override void Reset()
        {
            base.Reset();
            shieldCoordinatorGameObject = null;
            damage = 0f;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(shieldCoordinatorGameObject);

            if (this.RefreshCache<ShieldCoordinator>(go, ref m_chachedShieldCoordinatorGO, ref m_shieldCoordinator))
            {
                // IsValid is set before Damage on the object returned by ReceivedAttackInfo. After
                // Reset, damage is 0, and that 0 is still written and marked valid.
                AttackInfo atkInfo = m_shieldCoordinator.ReceivedAttackInfo;
                atkInfo.IsValid = true;
                atkInfo.Damage = damage.Value;
            }
            Finish();
        }
    }
}
