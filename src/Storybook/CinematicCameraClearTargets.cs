/*
 * A PlayMaker action that empties the cinematic target list on CameraSystem's main camera and
 * finishes in the same frame. Unlike CameraSystem.ClearCinematicTargets, it neither checks whether
 * a cinematic is playing nor stops it.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Com.LuisPedroFonseca.ProCamera2D;

namespace Storybook
{
	[ActionCategory("DTales/Camera")]
	public class CinematicCameraClearTargets : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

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
				Finish ();
				return;
			}

			cameraCinematics.CinematicTargets.Clear();
			Finish ();
		}
	}
}
