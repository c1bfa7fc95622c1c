/*
 * Formation module for pull-push that tracks ground, hanging and wall state for every character
 * except the one in the pull-push slot, and asks the gripped object whether it is blocked. Each
 * fixed step, CheckFormationInfo resets and recomputes the flags. The wall getters then hide the
 * wall on the side given by PullSide, which is set from outside.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;

	[Serializable]
	public class PullPushModule : FormationModule
	{
		[NonSerialized]
		private PullPushFormation m_pullPushFormation;
		[NonSerialized]
		private CharacterSide m_pullSide;
		private bool m_partiallyOnGround;
		private bool m_onWallLeft;
		private bool m_onWallRight;
		
		public PullPushModule() : base() { }

        public bool IsPartiallyOnGround
        {
            get { return m_partiallyOnGround; }
        }

		public bool IsOnWallLeft
		{
			// A wall on the pull side is not reported: with PullSide LEFT, IsOnWallLeft is false
			// whatever m_onWallLeft holds.
			get { return m_onWallLeft && (m_pullSide != CharacterSide.LEFT); }
		}

		public bool IsOnWallRight
		{
			get { return m_onWallRight && (m_pullSide != CharacterSide.RIGHT); }
		}

        public CharacterSide PullSide
        {
            get { return m_pullSide; }
            set { m_pullSide = value; }
        }

		public bool IsPullPushObjBlockedOnRight()
		{
			// Both blocking checks look up the grip handler's PullPushObjReference on every call
			// and ask its pullPushObj.
			PullPushObjReference pullPushObjReference = m_pullPushFormation.pullPushConfiguration.GetGripHandler().GetComponent<PullPushObjReference>();
			return pullPushObjReference.pullPushObj.IsBlockedOnRight();
		}
		
		public bool IsPullPushObjBlockedOnLeft()
		{
			PullPushObjReference pullPushObjReference = m_pullPushFormation.pullPushConfiguration.GetGripHandler().GetComponent<PullPushObjReference>();
			return pullPushObjReference.pullPushObj.IsBlockedOnLeft();
		}

        public override void SetProperFormation(IFormation formation)
        {
            m_pullPushFormation = formation as PullPushFormation;
        }

        public override void FixedUpdateModule(IFormation formation)
        {
			CheckFormationInfo();
        }

        public int GetPullPushSlotIndex()
        {
            return m_pullPushFormation.pullPushConfiguration.GetPullPushSlotIndex();
        }

		private void CheckFormationInfo()
		{
            m_partiallyOnGround = false;
			SetFormationHanging(false);
			m_onWallLeft = false;
			m_onWallRight = false;

            int characterCount = m_formation.GetCharacterCount();
            int pullPushSlotIndex = m_pullPushFormation.pullPushConfiguration.GetPullPushSlotIndex();
            int onGroundCharacterCount = 0;
            for (int i = 0; i < characterCount; ++i)
			{
                // The character in the pull-push slot is left out of the ground, hanging and wall
                // checks.
                if (i != pullPushSlotIndex)
                {
                    Character character = m_formation.GetCharacterInSlot(i);

                    if (character.IsOnGround)
                    {
                        onGroundCharacterCount++;
                    }

                    if (!IsHanging)
                    {
                        CharaFormationModule characterModule = m_formation.GetCharaFormationModuleInSlot(i);

                        SetFormationHanging(characterModule.IsCharaHanging);
                    }
                    m_onWallLeft |= character.IsOnWallLeft;
                    m_onWallRight |= character.IsOnWallRight;
                }
			}
            // Compared against characterCount minus 1 because one slot is skipped: with 4
            // characters, 1 or 2 of the other 3 on ground gives true, while all 3 gives false.
            m_partiallyOnGround = (onGroundCharacterCount > 0) &&
                                  (onGroundCharacterCount < characterCount - 1);
		}
	}
}
