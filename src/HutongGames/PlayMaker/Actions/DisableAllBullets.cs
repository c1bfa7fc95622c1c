/*
 * PlayMaker state action that, on entering its state, asks the BulletSystem singleton to disable
 * all bullets if one exists, then finishes at once so the state machine can move on.
 */
using HutongGames.PlayMaker;
using Storybook.BulletSystem;
using Storybook.BulletSystem.FireParams;
using Storybook.BulletSystem.FireParams.FSM;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Dtales/Fire Scripts")]
    public class DisableAllBullets : FsmStateAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            Storybook.BulletSystem.BulletSystem bulletSystem = Storybook.BulletSystem.BulletSystem.Instance;

            if(bulletSystem)
            {
                bulletSystem.DisableAllBullets();
            }

            Finish();
        }
    }
}
