/*
 * Formation module that only keeps a typed reference to its comet formation; the cast leaves it
 * null for any other formation type.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;

	[Serializable]
	public class CometModule : FormationModule
	{
		[NonSerialized]
		private CometFormation m_cometFormation;
		
		public CometModule() : base() { }
		
		public CometFormation CometFormation
		{
			get { return m_cometFormation; }
		}

		public override void SetProperFormation(IFormation formation)
		{
			m_cometFormation = formation as CometFormation;
		}
	}
}
