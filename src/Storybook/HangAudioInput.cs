/*
 * Adds a hang sound to the formation audio. Each Update compares the hang module's joint state
 * with the previous frame's: it plays the hang event when the joint becomes enabled and triggers
 * its cue when the joint is released. The formation module must be a HangModule for the cast in
 * InitializeVariables to produce one.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class HangAudioInput : FormationAudioInput
	{
		[System.NonSerialized]
		HangModule m_hangModule = null;

		private bool m_previousHang = false;

		[Header ("Hang events")]
		public ObjectId hang = new ObjectId ("Hang", ObjectId.Usage.Animator);

		public HangAudioInput ()
		{
		}

		public override void InitializeVariables (bool recreateFormation)
		{
			base.InitializeVariables (recreateFormation);
			m_hangModule = m_formationModule as HangModule;
		}

		public override void Update()
		{
			base.Update ();

			bool hangEnabled = m_hangModule.IsHangJointEnabled ();
			if(hangEnabled != m_previousHang)
			{
				if(hangEnabled == true)
				{
					soundComponent.Play(hang);
				}
				else
				{
					soundComponent.TriggerCue(hang);
				}
				m_previousHang = hangEnabled;
			}
		}
	}
}
