/*
 * Counts how many direct children of the target GameObject are active and writes that number to
 * storeResult, once on entering the state or again on every update when everyFrame is set. If the
 * target cannot be resolved, nothing is written.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("PrileRel/GameObject")]
	[Tooltip("Gets the number of active children that a GameObject has.")]
	public class CountActiveChildren : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject to test.")]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the number of children in an int variable.")]
		public FsmInt storeResult;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void Reset()
		{
			gameObject = null;
			storeResult = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoGetActiveChildCount();

			if (!everyFrame)
				Finish();
		}
		
		public override void OnUpdate()
		{
			DoGetActiveChildCount();
		}
		
		private void DoGetActiveChildCount()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go==null) return;

            int result = 0;
			for (int i = 0; i < go.transform.childCount; i++)
			{
				GameObject child = go.transform.GetChild(i).gameObject;
				// activeInHierarchy counts a child only if it and every ancestor are active. So
				// when the target itself is inactive, the stored count is 0. Grandchildren are
				// never counted.
				if (child.activeInHierarchy)
					result++;
			}

			storeResult.Value = result;
		}		
	}
}
