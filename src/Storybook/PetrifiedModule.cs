/*
 * Formation module for the petrified formation that reads base and top character counts from the
 * standard configuration and speaking state from the brigade. The ground and wall properties are
 * fixed values that are never computed.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;

	[Serializable]
	public class PetrifiedModule : FormationModule
	{
		[NonSerialized]
		private PetrifiedFormation m_petrifiedFormation;
		
		public PetrifiedModule() : base() { }

		public int GetBaseCharaCount()
		{
			return m_petrifiedFormation.standardConfiguration.GetBaseCharaCount();
		}

		public int GetTopCharaCount()
		{
			return m_petrifiedFormation.standardConfiguration.GetTopCharaCount();
		}

		/// <summary>
		/// Always false, while the modules that scan characters compute this on each fixed step.
		/// </summary>
		public bool IsPartiallyOnGround
		{
			get { return false; }
		}

		public bool IsOnWallLeft
		{
			get { return false; }
		}

		public bool IsOnWallRight
		{
			get { return false; }
		}
		
		public PetrifiedFormation PetrifiedFormation
		{
			get { return m_petrifiedFormation; }
		}
		
        public bool IsSpeaking
        {
            get { return m_brigade.IsSpeaking(); }
        }
		
		public CharacterSide SpeakingSide
		{
			get { return m_brigade.GetSpeakingSide(); }
		}

        public override void SetProperFormation(IFormation formation)
        {
            // Casts m_formation, which SetFormation stores just before calling this.
            m_petrifiedFormation = m_formation as PetrifiedFormation;
        }
    }
}
