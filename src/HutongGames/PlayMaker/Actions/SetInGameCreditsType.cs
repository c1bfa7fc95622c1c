/*
 * Writes the selected InGameCreditsType into GameDB.Instance.inGameCredits once on state entry and
 * finishes immediately.
 */
using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Credits")]
    [Tooltip("Set the in-game credits type.")]
    public class SetInGameCreditsType : FsmStateAction
    {
        [RequiredField]
        [ObjectType(typeof(InGameCreditsType))]
        public FsmEnum inGameCreditsType;

        public override void Reset()
        {
            base.Reset();
            inGameCreditsType = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // The FsmEnum value is cast straight to InGameCreditsType; the ObjectType attribute
            // limits the editor to that enum.
            GameDB.Instance.inGameCredits.InGameCreditsType = (InGameCreditsType)inGameCreditsType.Value;
            Finish();
        }
    }
}
