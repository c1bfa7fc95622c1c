namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Spine")]
	[Tooltip("")]
	public class SpineAction : FsmStateAction
	{
        [RequiredField]
        [CheckForComponent(typeof(SkeletonAnimation))]
		[Tooltip("The GameObject with an AudioSource component.")]
		public FsmOwnerDefault gameObject;

		public override void Reset()
		{
		}

		// Code that runs on entering the state.
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null)
			{
			}
			// Finishes at once; the owner lookup has no effect.
			Finish();
		}

		// Code that runs every frame.
		public override void OnUpdate()
		{
		}
	}
}
