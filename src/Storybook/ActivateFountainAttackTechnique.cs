/*
 * PlayMaker state action that switches a FountainTrap's attack on or off when its state is
 * entered, then finishes in the same call. The target GameObject and its FountainTrap component
 * are kept in fields between entries.
 */
using HutongGames.PlayMaker;
using Storybook.Utils;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

#pragma warning disable 1591

namespace Storybook
{
	[ActionCategory("DTales/Character")]
    [Tooltip("Enable/disable the damage in the fountain trap script")]
	public class ActivateFountainAttackTechnique : FsmStateAction
	{ 
		[RequiredField]
        [CheckForComponent(typeof(FountainTrap))]
        [Tooltip("The GameObject with the FountainTrap component")]
        public FsmOwnerDefault fountainTrapGameObject;

        [Tooltip("Flag to activate or deactivate the attack")]
        public FsmBool activateAttack;

        protected FountainTrap m_fountainTrap;
        protected GameObject m_chachedTrapGO;


        public override void Reset()
        {
            base.Reset();
            // Both inputs are cleared here, so a freshly reset action has no target and no flag
            // value.
            fountainTrapGameObject = null;
            activateAttack = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            GameObject go = base.Fsm.GetOwnerDefaultTarget(fountainTrapGameObject);
            // RefreshCache receives the cached GameObject and component by reference.
            // ActivateAttack runs only when it returns true, while Finish runs in every case, so
            // the state never waits on this action.
            if(this.RefreshCache<FountainTrap>(go, ref m_chachedTrapGO, ref m_fountainTrap))
            {
                m_fountainTrap.ActivateAttack(activateAttack.Value);
            }
            Finish();
        }
    }
}
