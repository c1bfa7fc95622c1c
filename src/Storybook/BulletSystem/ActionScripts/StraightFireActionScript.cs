/*
 * Fire action for straight bullets: hands the FSM straight-bullet parameters, with transforms, to
 * the base fire action, which converts them and fires through the BulletSystem.
 */
using HutongGames.PlayMaker;
using Storybook.BulletSystem;
using Storybook.BulletSystem.FireParams;
using Storybook.BulletSystem.FireParams.FSM;
using UnityEngine;

namespace Storybook.BulletSystem.ActionScripts
{
    public class StraightFireActionScript : BaseFireActionScript
    {
        [ActionSection("GameObject settings")]
        [RequiredField]
        [Note("GameObject Parameters")]
        public FsmStraightBulletFireParamsWithTransform parameters;

        protected override FSMBaseFireParams GetParameters()
        {
            return parameters;
        }
    }
}
