/*
 * Applies one-shot overrides to a SkeletonUtilityBone on the owner object and finishes in the same
 * frame. Each FsmBool or FsmFloat left as None leaves its bone setting untouched, so only the
 * fields given a value or variable are written.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory ("Spine")]
	[Tooltip("")]
	[UnityEngine.RequireComponent (typeof(SkeletonUtilityBone))]
	public class SpineSkeletonBoneAction : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent (typeof(SkeletonUtilityBone))]
		[Tooltip("")]
		public FsmOwnerDefault gameObject;

		public FsmBool setMode;
		/// <summary>
		/// An enum field cannot be None, so setMode gates it: mode is written only when setMode is
		/// set and true.
		/// </summary>
		public SkeletonUtilityBone.Mode mode;
		public FsmBool position;
		public FsmBool zPosition;
		public FsmBool rotation;
		public FsmBool scale;
		public FsmBool flip;
		public FsmFloat overrideAlpha;
		public FsmBool flipX;
		SkeletonUtilityBone skeletonUtilityBone;

		UnityEngine.GameObject go;

		/// <summary>
		/// Resets every option to None, so a freshly added action changes nothing on the bone.
		/// </summary>
		public override void Reset()
		{
			setMode = new FsmBool { UseVariable = true };
			position = new FsmBool { UseVariable = true };
			zPosition = new FsmBool { UseVariable = true };
			rotation = new FsmBool { UseVariable = true };
			scale = new FsmBool { UseVariable = true };
			flip = new FsmBool { UseVariable = true };
			overrideAlpha = new FsmFloat { UseVariable = true };
			flipX = new FsmBool { UseVariable = true };
		}

		public override void OnEnter()
		{
			go = Fsm.GetOwnerDefaultTarget(gameObject);

			if (go)
			{
				skeletonUtilityBone = go.GetComponent<SkeletonUtilityBone>();

				if (!setMode.IsNone && setMode.Value)
					skeletonUtilityBone.mode = mode;
				if (!position.IsNone)
					skeletonUtilityBone.position = position.Value;
				if (!zPosition.IsNone)
					skeletonUtilityBone.zPosition = zPosition.Value;
				if (!rotation.IsNone)
					skeletonUtilityBone.rotation = rotation.Value;
				if (!scale.IsNone)
					skeletonUtilityBone.scale = scale.Value;
				if (!flip.IsNone)
					skeletonUtilityBone.flip = flip.Value;
				if (!overrideAlpha.IsNone)
					skeletonUtilityBone.overrideAlpha = overrideAlpha.Value;
				if (!flipX.IsNone)
					skeletonUtilityBone.flipX = flipX.Value;
			}
			// Finish runs even when no owner object is found, so the state never waits on this
			// action.
			Finish();
		}
	}
}
