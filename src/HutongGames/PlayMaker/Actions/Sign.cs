/*
 * Stores Mathf.Sign of value into storeSign, either once on entry or every frame when everyFrame
 * is set.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Math")]
    [Tooltip("Gets the sign of a float variable (1 means positive, -1 means negative, 0 means 0) and stores it into a variable.")]
	
	public class Sign : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The value to get the sign of.")]
        public FsmFloat value;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The variable in which to store the sign of value.")]
		public FsmFloat storeSign;

        public bool everyFrame;

        public override void Reset()
        {
            value = null;
            storeSign = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoSign();
            
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoSign();
        }
		
		void DoSign()
		{
			// Mathf.Sign returns 1 for zero and for positive input and -1 for negative input, so
			// storeSign only ever receives 1 or -1. For example, 0 gives 1 and -0.5 gives -1.
			storeSign.Value = Mathf.Sign( value.Value );
		}
    }
}
