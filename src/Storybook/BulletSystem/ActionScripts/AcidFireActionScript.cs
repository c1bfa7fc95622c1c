/*
 * A PlayMaker fire action whose only job is to hand its inspector-set
 * FsmAcidFireParamsWithTransform to BaseFireActionScript through GetParameters.
 */
using HutongGames.PlayMaker;
using Storybook.BulletSystem.FireParams.FSM;
using UnityEngine;
namespace Storybook.BulletSystem.ActionScripts
{
    public class AcidFireActionScript : BaseFireActionScript
    {
        [ActionSection("GameObject settings")]
        [RequiredField]
        [Note("GameObject Parameters")]
        public FsmAcidFireParamsWithTransform parameters;

        protected override FSMBaseFireParams GetParameters()
        {
            return parameters;
        }
    }
}
