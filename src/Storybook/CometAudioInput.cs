/*
 * Plays the comet sound when the comet formation reports that it became activated, on top of the
 * shared formation sounds. The state listener is subscribed once, on an initialization that does
 * not recreate the formation.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class CometAudioInput : FormationAudioInput
	{
		ListenerMethod<CometFormation.ActivationState> m_cometFormationEventMethod = null;

		[Header ("Comet events")]
		public ObjectId comet = new ObjectId ("Comet", ObjectId.Usage.Animator);

		public CometAudioInput()
		{
			m_cometFormationEventMethod = new ListenerMethod<CometFormation.ActivationState> (CometFormationEvent);
		}

		public override void InitializeVariables (bool recreateFormation)
		{
			base.InitializeVariables (recreateFormation);

			CometFormation cometFormation = m_formationModule.Formation as CometFormation;

			if(recreateFormation == false)
			{
				cometFormation.SubscribeToCometStateEvent (m_cometFormationEventMethod);
			}
		}

		private void CometFormationEvent(CometFormation.ActivationState cometState)
		{
			// Every other activation state is ignored, so only the switch to ACTIVATED plays the
			// sound.
			if(cometState == CometFormation.ActivationState.ACTIVATED)
			{
				soundComponent.Play (comet);
			}
		}
	}
}
