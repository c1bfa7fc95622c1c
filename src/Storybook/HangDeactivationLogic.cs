using System;
using UnityEngine;

namespace Storybook
{
	//Responsible for "logic" related to the Hang Deactivation and its behaviour
	[Serializable]
	public class HangDeactivationLogic 
	{
		public HangDeactivationLogic () 
		{
		}

		/// <summary>
		/// Returns true only when a hang was active and has been released on this call.
		/// </summary>
		public bool Update(bool interactionInput, HangFormation hangFormation)
		{
			if (interactionInput && hangFormation.hangConfiguration.IsJointEnabled())
			{
				// The joint is disabled before the area is disengaged.
				hangFormation.hangConfiguration.DisableHangJoint ();
				hangFormation.DisengageArea ();
				return true;
			}
			return false;
		}
		public void ResetLogic()
		{
		}
	}
}
