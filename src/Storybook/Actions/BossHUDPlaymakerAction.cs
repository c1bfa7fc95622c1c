/*
 * A PlayMaker state action that, on entering its state, looks up a BossHUD through the
 * SceneReferenceSystem by a string id. It hands the HUD the PlayMakerFSM whose float variables
 * hold the boss's health and maximum health, then sets the HUD's icon from the boss id. Every path
 * through OnEnter ends in Finish, so the state is never held open by this action. Passing the
 * error checks hands the HUD's per-frame health polling to BossHUD.Update.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace Storybook.Actions
{
    public class BossHUDPlaymakerAction : FsmStateAction
    {
        [SerializeField]
        [Tooltip("The GameObject that owns the FSM.")]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        public FsmString healthVarName;

        [RequiredField]
        public FsmString maxHealthVarName;

        [RequiredField]
        public FsmString bossId;

        [RequiredField]
        public string bossHUDId;

        /// <summary>
        /// Both ids start empty and are re-pointed with SetId on every OnEnter, so the same two
        /// instances are reused each time the state is entered.
        /// </summary>
        private ObjectId mBossHudRefId = new ObjectId(string.Empty,ObjectId.Usage.Animator);   
        private ObjectId mBossIconId = new ObjectId(string.Empty,ObjectId.Usage.Animator);     

        public override void OnEnter()
        {
            // Without a HUD id there is nothing to look up, so the action logs and finishes rather
            // than leaving the FSM stuck in this state.
            if(string.IsNullOrEmpty(bossHUDId))
            {
                Debug.LogError("bossHUDId is null!");                
                OnCompletion();
                return;
            }
            mBossHudRefId.SetId(bossHUDId);

            string bossStr = bossId.Value;
            mBossIconId.SetId(bossStr);

            SceneReferenceSystem sceneRefSys = SceneReferenceSystem.Instance;
            GameObject bossHudGO = sceneRefSys.Get(mBossHudRefId);
            BossHUD bossHUD = bossHudGO.GetComponent<BossHUD>();
            if(bossHUD == null)
            {
                Debug.LogError("Hud doesn't have BossGUI component!");
                OnCompletion();
                return;
            }

            // The explicitly assigned GameObject is used only for SpecifyGameObject; any other
            // owner option falls back to the GameObject that runs this FSM.
            GameObject go = gameObject.OwnerOption == OwnerDefaultOption.SpecifyGameObject 
            ? gameObject.GameObject.Value 
            : Fsm.GameObject;

            // A missing GameObject becomes a null FSM, which BossHUD.Update treats as nothing to
            // poll.
            bossHUD.SetFsmParams(go == null 
            ? null 
            : go.GetComponent<PlayMakerFSM>(),healthVarName.Value,maxHealthVarName.Value);

            bossHUD.SetBossIcon(mBossIconId);
            OnCompletion();
        }

        private void OnCompletion()
        {
            Finish();
        }
    }
}
