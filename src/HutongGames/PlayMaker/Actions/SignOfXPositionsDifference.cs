/*
 * Stores the sign of the first GameObject's world x minus the second's into storeSign, either once
 * on entry or every frame when everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Transform")]
    [Tooltip("Stores into a float variable the sign of the difference between two transform.position.x values.")]
	
	public class SignOfXPositionsDifference : FsmStateAction
    {
		[RequiredField]
		public FsmGameObject firstTransform;
        
		[RequiredField]
		public FsmGameObject secondTransform;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmFloat storeSign;

        public bool everyFrame;

        public override void Reset()
        {
            firstTransform = null;
			secondTransform = null;
			storeSign = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoComputeSign();            
            
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoComputeSign();
        }
		
		void DoComputeSign()
		{			
			// When either GameObject is missing, storeSign keeps its previous value. Example:
			// first x 3 and second x 5 give diff -2, which stores -1; equal x gives 0, which
			// Mathf.Sign turns into 1.
			if (firstTransform.Value != null && secondTransform.Value != null)
            {
			    float diff = firstTransform.Value.transform.position.x - secondTransform.Value.transform.position.x;
			    storeSign.Value = Mathf.Sign( diff );
            }
		}
    }
}
