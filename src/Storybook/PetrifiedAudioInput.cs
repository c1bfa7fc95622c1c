/*
 * Uses the shared formation audio unchanged. The constructor and InitializeVariables only pass
 * through to the base behaviour.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class PetrifiedAudioInput : FormationAudioInput
	{
		public PetrifiedAudioInput ()
		{
			
		}

		public override void InitializeVariables (bool recreateFormation)
		{
			base.InitializeVariables (recreateFormation);
		}
	}
}
