/*
 * Formation module for the line formation that recomputes ground contact, hanging, wall contact
 * and the highest grounded character's height on each fixed step. CheckFormationInfo resets every
 * value before scanning all slots, and the getters return its latest results.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;

	[Serializable]
	public class LineModule : FormationModule
	{
		[NonSerialized]
		private bool m_partiallyOnGround;
		private bool m_onWallLeft;
		private bool m_onWallRight;
        private float m_onGroundMaxYCoordinate;
		
		public LineModule() : base() { }

        public bool IsPartiallyOnGround
        {
            get { return m_partiallyOnGround; }
        }
				
        public float GetOnGroundMaxYCoordinate
        {
            get { return m_onGroundMaxYCoordinate; }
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

            int characterCount = m_formation.GetCharacterCount();
            int onGroundCharacterCount = 0;

            // Check ground
            m_onGroundMaxYCoordinate = Mathf.NegativeInfinity;
			// The height starts at negative infinity, so the first grounded character sets it, and
			// it stays negative infinity when no character is grounded.
			for (int i = 0; i < characterCount; ++i)
			{
				Character character = m_formation.GetCharacterInSlot(i);
				
                if (character.IsOnGround)
				{
                    onGroundCharacterCount++;
                    // Keeps the larger y: grounded characters at y 1.0 and 2.5 leave 2.5.
                    m_onGroundMaxYCoordinate = (m_onGroundMaxYCoordinate > character.transform.position.y) ? m_onGroundMaxYCoordinate : character.transform.position.y;
				}
				// Once one character is hanging the remaining checks stop, so the line counts as
				// hanging if any character is.
				if (!IsHanging)
				{
					CharaFormationModule characterModule = m_formation.GetCharaFormationModuleInSlot(i);
					
					SetFormationHanging(characterModule.IsCharaHanging);
				}
                m_onWallLeft |= character.IsOnWallLeft;
                m_onWallRight |= character.IsOnWallRight;
			}

            // True only for a mix: with 4 characters, 1 to 3 on ground gives true, while 0 or 4
            // gives false.
            m_partiallyOnGround = (onGroundCharacterCount > 0) && 
                                  (onGroundCharacterCount < characterCount);
		}
	}
}
