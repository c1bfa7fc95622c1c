/*
 * Plays the dash sound when the dash formation reports that it became activated, on top of the
 * shared formation sounds. The state listener is subscribed once, on an initialization that does
 * not recreate the formation.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class DashAudioInput : FormationAudioInput
	{
		ListenerMethod<DashFormation.ActivationState> m_dashFormationEventMethod = null;

		[Header ("Dash events")]
		public ObjectId dash = new ObjectId ("Dash", ObjectId.Usage.Animator);

		public DashAudioInput()
		{
			m_dashFormationEventMethod = new ListenerMethod<DashFormation.ActivationState> (DashFormationEvent);
		}

		public override void InitializeVariables (bool recreateFormation)
		{
			base.InitializeVariables (recreateFormation);

			DashFormation dashFormation = m_formationModule.Formation as DashFormation;

			if(recreateFormation == false)
			{
				dashFormation.SubscribeToDashStateEvent (m_dashFormationEventMethod);
			}
		}

		private void DashFormationEvent(DashFormation.ActivationState dashState)
		{
			// Every other activation state is ignored, so only the switch to ACTIVATED plays the
			// sound.
			if(dashState == DashFormation.ActivationState.ACTIVATED)
			{
				soundComponent.Play (dash);
			}
		}
	}
}
