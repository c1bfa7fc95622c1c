/*
 * A PlayMaker action that appends the given object to the main camera's cinematic targets and
 * advances the cinematic. It eases in over ZoomTime with ZoomValue as the zoom, then finishes in
 * the same frame. A missing target, camera or component logs an error.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Com.LuisPedroFonseca.ProCamera2D;

namespace Storybook
{
	[ActionCategory("DTales/Camera")]
	public class CinematicCameraAddTarget : FsmStateAction
	{
		[RequiredField]
		[HutongGames.PlayMaker.Tooltip("Target to be added")]
		public FsmGameObject Target;

		[HutongGames.PlayMaker.Tooltip("Zoom Amount for given target")]
		public FsmFloat ZoomValue;

		[HutongGames.PlayMaker.Tooltip("Zoom Time for given target")]
		public FsmFloat ZoomTime;

		public override void OnEnter()
		{
			base.OnEnter();

			// IsNone catches an unset FSM variable, and the null test catches an empty or
			// destroyed object.
			if (Target.IsNone || Target.Value == null) 
			{
				Debug.LogError ("No target set for cinematic camera!");
				Finish ();
				return;
			}

			// Instance is used without a null check, so a CameraSystem must exist in the scene.
			GameObject goMainCamera = Storybook.CameraSystem.CameraSystem.Instance.MainCamera;

			if (goMainCamera == null)
			{
				Debug.LogError ("Cannot find MainCamera in CameraSystem!");
				Finish ();
				return;
			}

			ProCamera2DCinematics cameraCinematics = goMainCamera.GetComponent<ProCamera2DCinematics>();

			if (cameraCinematics == null)
			{
				Debug.LogError ("Cannot find cinematic Camera!");
				return;
			}

			CinematicTarget cinematicTarget = new CinematicTarget()
			{
				TargetTransform = Target.Value.transform,
				EaseInDuration = ZoomTime.Value,
				HoldDuration = -1f,
				Zoom = ZoomValue.Value,
				EaseType = EaseType.EaseOut,
			};

			cameraCinematics.CinematicTargets.Add( cinematicTarget );
			// Called right after Add, so the cinematic advances once the new target is in the
			// list.
			cameraCinematics.GoToNextTarget();
			Finish ();
		}
	}
}
