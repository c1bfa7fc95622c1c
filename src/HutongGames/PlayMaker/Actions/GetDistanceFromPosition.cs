using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GUI)]
	[Tooltip("Gets the distance between a game object and a position.")]
	public class GetDistanceFromPosition : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Measure distance from this GameObject.")]
		public FsmOwnerDefault gameObject;
		
	
		[Tooltip("The position to which to measure distance.")]
		public FsmVector3 position;

		[Tooltip("If it is set, then the Position variable is relative to this game object.")]
		public FsmGameObject targetGameObject;
		
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the distance in a float variable.")]
		public FsmFloat storeResult;
		
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void Reset()
		{
			gameObject = null;
			position = null;
			targetGameObject = null;
			storeResult = null;
			// Unlike most actions here, this one defaults to repeating every frame.
			everyFrame = true;
		}

		public override void OnEnter()
		{	
			DoGetDistance();

			if (!everyFrame)
				Finish();
		}

		public override void OnUpdate()
		{
			DoGetDistance();
		}

		private void DoGetDistance()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null) return;
			if (storeResult == null) return;
			
            Vector3 targetPosition = position.Value;
            // The offset is added to the world position only, with no rotation or scale applied.
            // For example, a target at (10,0,0) with position (0,2,0) gives the point (10,2,0).
            if (!targetGameObject.IsNone && targetGameObject.Value != null)
            {
                targetPosition += targetGameObject.Value.transform.position;
            }

            // If the owner sits at (10,0,0) and the point is (10,2,0), the stored distance is 2.
            storeResult.Value = Vector3.Distance(go.transform.position, targetPosition);
		}		
	}
}
