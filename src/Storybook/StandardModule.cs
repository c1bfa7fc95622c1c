/*
 * Formation module for the standard formation that rescans the characters for ground, hanging and
 * wall contact on each fixed step. It also exposes base and top counts and the brigade's speaking
 * state. Unlike the other ground scans, partial ground is judged against the configuration's base
 * character count rather than the total.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;

	[Serializable]
	public class StandardModule : FormationModule
	{
		[NonSerialized]
		private StandardFormation m_standardFormation;
        private bool m_partiallyOnGround;
		private bool m_onWallLeft;
		private bool m_onWallRight;

        public StandardModule() : base() { }

		public int GetBaseCharaCount()
		{
			return m_standardFormation.standardConfiguration.GetBaseCharaCount();
		}
		
		public int GetTopCharaCount()
		{
			return m_standardFormation.standardConfiguration.GetTopCharaCount();
		}

        public bool IsPartiallyOnGround
        {
            get { return m_partiallyOnGround; }
        }
		
		public bool IsOnWallLeft
		{
			get { return m_onWallLeft; }
		}

		public bool IsOnWallRight
		{
			get { return m_onWallRight; }
		}
		
		public StandardFormation StandardFormation
		{
			get { return m_standardFormation; }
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
            m_standardFormation = m_formation as StandardFormation;
        }

        public override void FixedUpdateModule(IFormation formation)
        {
			CheckFormationInfo();
        }

		private void CheckFormationInfo()
		{
            m_partiallyOnGround = false;
			SetFormationHanging(false);
			m_onWallLeft = false;
			m_onWallRight = false;
			
			int characterCount = m_standardFormation.GetCharacterCount();
            int onGroundCharacterCount = 0;

            // Check ground
			for (int i = 0; i < characterCount; ++i)
			{
				Character character = m_standardFormation.GetCharacterInSlot(i);
				
                if (character.IsOnGround)
				{
                    onGroundCharacterCount++;
				}
				
				// Once one character is hanging the remaining checks stop, so the formation counts
				// as hanging if any character is.
				if (!IsHanging)
				{
					CharaFormationModule characterModule = m_standardFormation.GetCharaFormationModuleInSlot(i);
	
					SetFormationHanging(characterModule.IsCharaHanging);
				}
                m_onWallLeft |= character.IsOnWallLeft;
                m_onWallRight |= character.IsOnWallRight;
			}
            int baseCharaCount = m_standardFormation.standardConfiguration.GetBaseCharaCount();
            // Example with 5 characters and a base of 3: 2 on ground gives true, 3 gives false,
            // and 4, with a top character also grounded, gives false as well.
            m_partiallyOnGround = (onGroundCharacterCount > 0) && 
                                  (onGroundCharacterCount < baseCharaCount);
		}
	}
}
