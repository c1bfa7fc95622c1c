/*
 * A PlayMaker action that finds a brigade by scene-reference ID, follows it to its formation
 * manager and that manager's formation reference, and hands the camera to rails following that
 * reference's Transform over the given time. Any missing link in the chain logs the failing step
 * and finishes without touching the camera.
 */
using Rewired;
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
	[ActionCategory("DTales/Camera")]
	public class EnableRailsOnBrigade : FsmStateAction
	{
		[RequiredField]
		[HutongGames.PlayMaker.Tooltip("Brigade SceneReference ID.")]
		public FsmString BrigadeStringReference;
		[RequiredField]
		[Note("Transition Time")]
		public FsmFloat transitionTime;

		/// <summary>
		/// Reused on every entry; its ID is overwritten from the FSM string before each lookup.
		/// </summary>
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

			CameraSystem.CameraSystem.Instance.EnableRails(transitionTime.Value, formationReference.transform);
			Finish();
		}
	}
}
