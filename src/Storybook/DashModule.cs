/*
 * Formation module for the dash formation that exposes the dash direction and recomputes ground,
 * wall and hanging flags from the characters on each fixed step. FixedUpdateModule calls
 * CheckFormationInfo, which resets every flag before scanning the slots, so no value carries over
 * from the previous step; the getters return the latest results.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;

	[Serializable]
	public class DashModule : FormationModule
	{
		[NonSerialized]
		private DashFormation m_dashFormation;
		[NonSerialized]
		private bool m_partiallyOnGround;
		[NonSerialized]
		private bool m_onWallLeft;
		[NonSerialized]
		private bool m_onWallRight;
		
		public DashModule() : base() { }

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
		
        public override void SetProperFormation(IFormation formation)
        {
            m_dashFormation = formation as DashFormation;
        }

        public override void FixedUpdateModule(IFormation formation)
        {
			CheckFormationInfo();
        }

        public CharacterSide GetDashDirection()
        {
			return m_dashFormation.GetDirection();
        }

		private void CheckFormationInfo()
		{
            m_partiallyOnGround = false;
			SetFormationHanging(false);
			m_onWallLeft = false;
			m_onWallRight = false;

            int characterCount = m_formation.GetCharacterCount();
            int onGroundCharacterCount = 0;

            // Check ground
			for (int i = 0; i < characterCount; ++i)
			{
				Character character = m_formation.GetCharacterInSlot(i);
				
                if (character.IsOnGround)
				{
                    onGroundCharacterCount++;
				}
				
				// Once one character is hanging the checks stop, so the formation counts as
				// hanging if any character is.
				if (!IsHanging)
				{
					CharaFormationModule characterModule = m_formation.GetCharaFormationModuleInSlot(i);
					
					SetFormationHanging(characterModule.IsCharaHanging);
				}
                m_onWallLeft |= character.IsOnWallLeft;
                m_onWallRight |= character.IsOnWallRight;
			}

            // True only for a mix: with 3 characters, 1 or 2 on ground gives true, while 0 or 3
            // gives false.
            m_partiallyOnGround = (onGroundCharacterCount > 0) && 
                                  (onGroundCharacterCount < characterCount);
		}
	}
}
