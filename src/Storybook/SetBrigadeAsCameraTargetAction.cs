/*
 * A PlayMaker action that finds a brigade by scene-reference ID, follows it to its formation
 * reference, and makes that Transform the camera's only target, fading out rails and earlier
 * targets over the given time. Each failed lookup logs the step that failed and finishes without
 * changing the camera.
 */
using Rewired;
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
	[ActionCategory("DTales/Camera")]
	public class SetBrigadeAsCameraTargetAction : FsmStateAction
	{
		[RequiredField]
		[HutongGames.PlayMaker.Tooltip("Brigade SceneReference ID.")]
		public FsmString BrigadeStringReference;
		[RequiredField]
		[Note("Transition Time")]
		public FsmFloat transitionTime;

		ObjectId mBrigadeRefId = new ObjectId("Brigade Ref Id", ObjectId.Usage.Animator);

		public override void OnEnter()
		{
			base.OnEnter();
			mBrigadeRefId.SetId(BrigadeStringReference.Value);

			GameObject brigadeGO = SceneReferenceSystem.Instance.Get(mBrigadeRefId);

			if (brigadeGO == null)
			{
				Debug.LogError("Unable to get reference to Brigade");
				Finish();
				return;
			}

			Brigade brigadeComponent = brigadeGO.GetComponent<Brigade>();

			if (brigadeComponent == null)
			{
				Debug.LogError("Unable to get Brigade component");
				Finish();
				return;
			}

			FormationManager formationManager = brigadeComponent.GetFormationManager();

			if (formationManager == null)
			{
				Debug.LogError("Unable to get Formation Manager");
				Finish();
				return;
			}

			var formationReference = formationManager.GetFormationReference();

			if (formationReference == null)
			{
				Debug.LogError("Unable to get Formation Reference");
				Finish();
				return;
			}

            // The returned instance ID is not kept, so this action gives no handle for a later
            // CameraSystem.RemoveTarget call.
            CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAllAsync(formationReference.transform, transitionTime.Value);
			Finish();
		}
	}
}
