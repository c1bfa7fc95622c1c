/*
 * Fire action for bombs: supplies the FSM bomb parameters, with transforms, to the base fire
 * action, which converts them and asks the BulletSystem to fire.
 */
using HutongGames.PlayMaker;
using Storybook.BulletSystem;
using Storybook.BulletSystem.FireParams;
using Storybook.BulletSystem.FireParams.FSM;
using UnityEngine;

namespace Storybook.BulletSystem.ActionScripts
{
	public class BombFireActionScript : BaseFireActionScript
	{
        [ActionSection("GameObject settings")]
        [RequiredField]
        [Note("GameObject Parameters")]
        public FsmBombFireParamsWithTransform parameters;

        protected override FSMBaseFireParams GetParameters()
        {
            return parameters;
        }
    }
}
