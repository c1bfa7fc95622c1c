/*
 * A PlayMaker action that sets the letterbox flag on the main camera's cinematics component, calls
 * Toggle on it, and finishes in the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Com.LuisPedroFonseca.ProCamera2D;

namespace Storybook
{
	[ActionCategory("DTales/Camera")]
	public class CinematicCameraToggle : FsmStateAction
	{
		[HutongGames.PlayMaker.Tooltip("If true the camera will show bars on top and bottom during the cinematic sequence")]
		public FsmBool UseLetterbox = true;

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

			// A missing component only logs here. The check below then skips the toggle, but the
			// action still finishes.
			if (cameraCinematics == null) 
			{
				Debug.LogError ("No Cinematics component found");
			}

			if (ProCamera2D.Instance != null && cameraCinematics != null)
			{
				var bLetterbox = UseLetterbox.Value;

				// The FSM's letterbox choice applies only when nothing is playing; while a
				// cinematic plays, the flag is forced true before Toggle.
				if(cameraCinematics.IsPlaying)
				{
					// When playing, bar should be set permanently.
					cameraCinematics.UseLetterbox = true;
				}
				else
				{
					// When not playing, bar should be showed depending on arguments.
					cameraCinematics.UseLetterbox = bLetterbox;
				}
				

				cameraCinematics.Toggle();

			}

			Finish ();
		}
	}
}
