using System;
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class DashConfiguration : FormationConfigurationWrapper, IFormationConfiguration {
		[Header("Dash Formation")]
		public float charaGap;

		[Tooltip("Rotation of the character during the dash")]
		public float                charaRotation     = 35.0f;

		[Header("Brigade parameters")]
		public Vector2              sizeModifier      = new Vector2();

		public Vector2              offsetModifier    = new Vector2();

		// CACHE
		private int                 m_slotCount;

		// Caches - Cached for optimizing the performances
		private Vector2             m_jointPosition;
		private Quaternion          m_rotationDashLeft;
		private Quaternion          m_rotationDashRight;

		// PUBLIC FUNCTIONS
		public bool RotateCharaPositionOnActivation() {
			return false;
		}

		public void ResetRotation() {
			for (int slotIndex = 0; slotIndex < m_slotCount; slotIndex++) {
				PositionCharacterData charaData = GetPositionCharaData(slotIndex);
				charaData.rotation = Quaternion.identity;
			}
		}

		/** dashDirection: the character formation will move towards this direction */
		public void ConfigureRotation(CharacterSide dashDirection) {
			// Members lean toward the dash direction; the outer rotation is the inverse and turns
			// the hinge anchor to match the leaning body.
			bool directionRight = dashDirection == CharacterSide.RIGHT;
			Quaternion innerRotation = directionRight ? m_rotationDashRight : m_rotationDashLeft;
			Quaternion outerRotation = directionRight ? m_rotationDashLeft : m_rotationDashRight;

            // Here we are configuring the rotations and the constraints of every 
            // character but the first and the last.  This because those two are
            // the only ones who will rotate more (so they are not rotating like
            // internal characters)
			for (int slotIndex = 1; slotIndex < m_slotCount - 1; slotIndex++) {
				PositionCharacterData charaData = GetPositionCharaData(slotIndex);
				charaData.rotation = innerRotation;

                // Translate the anchor of the constraint
                HingeJoint2D constraint = GetCharaCharaJoint(slotIndex - 1, slotIndex) as HingeJoint2D;
                // m_jointPosition is stored unrotated, so rotating it here is the only per-call
                // work needed to keep the hinge aligned.
                constraint.connectedAnchor = outerRotation * m_jointPosition;
			}

			if (directionRight) {
                // Rotation of the first character, to high up the gap
				PositionCharacterData chara0 = GetPositionCharaData(0);
				chara0.rotation = innerRotation;

                // Last character must lose preheight
				PositionCharacterData chara1 = GetPositionCharaData(m_slotCount - 1);
				chara1.rotation = Quaternion.identity;

                // The constraint must be updated so we will lose a little bit of hing joint distance to translate this rotation
				HingeJoint2D constraintJoin = GetCharaCharaJoint(m_slotCount - 2, m_slotCount - 1) as HingeJoint2D;
				// Slot 0 keeps its default anchor when dashing right because the last slot is
				// upright and its anchor needs no rotation.
				constraintJoin.connectedAnchor = m_jointPosition;
			}
			else {
                // Speculare operation of other direction
				PositionCharacterData chara0 = GetPositionCharaData(0);
				chara0.rotation = Quaternion.identity;

				PositionCharacterData chara1 = GetPositionCharaData(m_slotCount - 1);
				chara1.rotation = innerRotation;

				HingeJoint2D constraintJoin = GetCharaCharaJoint(m_slotCount - 2, m_slotCount - 1) as HingeJoint2D;
				// Going left, the last slot leans, so its anchor is rotated like those of the
				// inner slots.
				constraintJoin.connectedAnchor = outerRotation * m_jointPosition;
			}
		}

		// FORMATION CONFIGURATION WRAPPER
		protected override IFormationConfiguration GetFormationConfiguration() {
			return this;
		}

		// FORMATION CONFIGURATION IMPLEMENTATION
		protected override bool CheckSupport(int slotCount) {
			return true;
		}

		/** Setup the chara positions and caching some parameters for the dash formation */
		protected override void SetupPositions(int slotCount) {
			m_slotCount = slotCount;

			// Members are spaced charaGap apart and centred on x 0: four members with gap 2 sit at
			// -3, -1, 1, 3.
			float totalGaps     = (m_slotCount - 1) * charaGap;
			float startPivotX   = -totalGaps * 0.5f;

            // rotate it from the other direction so in update we just need to apply the rotation
            // we can do that because the chara gap is fixed
			float jointPositionX = totalGaps / (m_slotCount - 1);
			// The anchor points back toward the previous member, which is at a smaller x.
			m_jointPosition      = new Vector2(-jointPositionX, 0.0f);

			m_rotationDashLeft   = Quaternion.Euler(0.0f, 0.0f, charaRotation);
			m_rotationDashRight  = Quaternion.Euler(0.0f, 0.0f, -charaRotation);
			
			for (int slotIndex = 0;
				 slotIndex < m_slotCount;
				 slotIndex ++)
			{
				PositionCharacterData charaData = GetPositionCharaData(slotIndex);
				charaData.position = new Vector3(startPivotX + charaGap * slotIndex, 0.0f, 0.0f);
			}

			SetFormationPosition(Vector3.zero, false);
			SetFormationPositionOffset(Vector3.zero);
		}

		protected override void ConfigureFormationTrigger() {
			// The width counts one gap more than the span between end members, leaving half a gap
			// of margin at each end; the height is set only by sizeModifier.y.
			m_formationTriggerSize.Set(charaGap * m_slotCount + sizeModifier.x, sizeModifier.y, 0.0f);
			// Adding half the height puts the bottom edge at the formation origin.
			m_formationTriggerOffset.Set(offsetModifier.x, m_formationTriggerSize.y * 0.5f + offsetModifier.y, 0.0f);
		}

		protected override void CreateFormationPhysics() {
			m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
		}

		protected override void CreateConstraints() {
			for (int slotIndex = 0;
				 slotIndex < m_slotCount - 1;
				 slotIndex++)
			{
				GameObject  gameobject1 = m_physicsSlotList[slotIndex];
				GameObject  gameobject2 = m_physicsSlotList[slotIndex + 1];

				float distance          = (GetPositionCharaData(slotIndex + 1).position - GetPositionCharaData(slotIndex).position).magnitude;
				Joint2D     newJoint    = PhysicsUtility.CreateHingeJoint(gameobject1, gameobject2.transform.GetComponent<Rigidbody2D>(), 0.0f, 0.0f, Vector2.zero, m_jointPosition, true);

                AddCharaCharaJoint(slotIndex, slotIndex + 1, newJoint, distance);
			}
		}
	}

}
