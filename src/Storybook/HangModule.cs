/*
 * Formation module for the hang formation that marks itself hanging at construction and reads
 * whether the hang configuration's joint is enabled.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;
	
	[Serializable]
	public class HangModule : FormationModule
	{
		[NonSerialized]
		private HangFormation m_hangFormation;

		public HangModule() : base() 
		{
			// Nothing in this class clears the flag, so IsHanging stays true.
			SetFormationHanging(true);
		}
		
		public HangFormation HangFormation
		{
			get { return m_hangFormation; }
		}

		public bool IsHangJointEnabled()
		{
			return m_hangFormation.hangConfiguration.IsJointEnabled();
		}
		
		public override void SetProperFormation(IFormation formation)
		{
			m_hangFormation = m_formation as HangFormation;
		}
	}
}
