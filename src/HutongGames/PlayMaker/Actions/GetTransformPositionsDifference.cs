// Store into a Vector3 variable, the difference between two transform.position values.

using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("PrileRel/Transform")]
	[Tooltip("Store into a Vector3 variable, the difference between two transform.position values.")]
	public class GetTransformPositionsDifference : FsmStateAction
	{

		[RequiredField]
		public FsmGameObject firstTransform;
		[RequiredField]
		public FsmGameObject secondTransform;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmVector3 storePositionsDifference;

		/// <summary>
		/// When set, the difference is recomputed on every update instead of once on entry.
		/// </summary>
		public bool everyFrame;

		public override void Reset()
		 {
			 firstTransform = null;
			 secondTransform = null;
			 storePositionsDifference = null;
			 everyFrame = false;
		 }

		 public override void OnEnter()
		 {
			DoComputeDifference();

			if (!everyFrame)
			{
				Finish();
			}
		 }
		 
		 public override void OnUpdate()
		 {
			DoComputeDifference();
		 }

		 private void DoComputeDifference()
		 {
			// The order is first minus second. For example, first at (5,2,0) and second at (1,1,0)
			// give (4,1,0), a vector pointing from the second object toward the first.
			storePositionsDifference.Value = firstTransform.Value.transform.position - secondTransform.Value.transform.position;
		 }
		 

	}
}
