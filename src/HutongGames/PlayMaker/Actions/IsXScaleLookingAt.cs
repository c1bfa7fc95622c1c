/*
 * Decides whether an object faces a target along X by comparing the sign of its local X scale with
 * the side of the target. The target is either a world position, or an object's position plus an
 * optional offset. It is checked on entry and, with everyFrame, on each update.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Transform")]
	[Tooltip("Checks if a Transform's X scale is facing towards a Target Position.")]

	public class IsXScaleLookingAt : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The game object of which to check the Transform's X scale.")]
		public FsmOwnerDefault gameObject;

		[Tooltip("If provided, the Target Position below will be relative to this game object.")]
		public FsmGameObject targetObject;

		[Tooltip("If the Target Object has been provided, this position will be relative to that. Otherwise, it is in World Space.")]
		public FsmVector3 targetPosition;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Bool variable in which to store whether the Game Object is looking towards Target Position.")]
		public FsmBool storeIsLookingAt;

		public bool everyFrame;

		private Vector3 target;

		public override void Reset()
		{
			gameObject = null;
			targetObject = null;
			targetPosition = null;
			storeIsLookingAt = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoCheckIsLookingAt();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckIsLookingAt();
		}

		private void DoCheckIsLookingAt()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

			// These early returns leave storeIsLookingAt holding whatever value it had before.
			if (go == null)
			{
				return;
			}

			if (targetObject.IsNone && targetPosition.IsNone)
			{
				return;
			}

			// A Target Object that is set but empty falls back to using Target Position alone.
			if (targetObject.IsNone || targetObject.Value == null)
			{
				target = targetPosition.Value;
			}
			else
			{
				target = targetObject.Value.transform.position;
				if (!targetPosition.IsNone)
				{
					target += targetPosition.Value;
				}
			}

			float scale = Mathf.Sign(go.transform.localScale.x);
			float dirToTarget = Mathf.Sign(target.x - go.transform.position.x);

			// A local X scale of -2 with the target at x=5 and the object at x=8 gives signs -1
			// and -1, so the object is looking at the target.
			bool isLookingAt = scale == 0 ? false : dirToTarget == 0? true : scale == dirToTarget;
			storeIsLookingAt.Value = isLookingAt;

		}

		/// <summary>
		/// The editor reports the first missing input: a target first, then the result variable.
		/// </summary>
		public override string ErrorCheck()
		{
			if (targetObject.IsNone && targetPosition.IsNone)
			{
				return "You must provide at least one of Target Object and Target Position!";
			}

			if (storeIsLookingAt.IsNone)
			{
				return "You must provide a variable in which to store the result!";
			}

			return string.Empty;
		}
	}
}
