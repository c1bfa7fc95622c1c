/*
 * Collapses all slots onto the origin and links them with distance joints that are re-targeted
 * when this formation takes over from another. CreateConstraints gives each slot except the last
 * one distance joint. TranslatePhysicsSlotToOtherFormation then reconnects those joints into a
 * single chain at distance charaGap. It also records the chain order in a list that
 * GetJointOrderCharaIndex reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class FailConfiguration : FormationConfigurationWrapper, IFormationConfiguration {
		[Header("Chara Constraints")]
		[Tooltip("Constraint distance that will be set in the fail formation")]
		public float charaGap;

		[Header("Brigade parameters")]
		public Vector2              sizeModifier   = new Vector2();

		public Vector2              offsetModifier = new Vector2();

		// CACHE
		private int                 m_slotCount;

		// JOINT CACHE
		private List<int>           m_joinOrderCharaIndexList = new List<int>();

		// PUBLIC FUNCTIONS
		public bool RotateCharaPositionOnActivation() {
			// Unlike the other formations, this one asks for character positions to be rotated on
			// activation.
			return true;
		}

		public int GetJointOrderCharaIndex(int jointIndex) {
			// Returns the slot at a given step of the chain; entries stay -1 until
			// TranslatePhysicsSlotToOtherFormation fills them.
			return m_joinOrderCharaIndexList[jointIndex];
		}

		// FORMATION CONFIGURATION WRAPPER
		protected override void CustomizeInterpolatorRuntimeParameters() {
			// Positions are not interpolated, and gravity correction is off.
			m_interpolatorRuntimeParameters.dontInterpolatePosition     = true;
			m_interpolatorRuntimeParameters.applyGravityCorrection      = false;
		}

		protected override IFormationConfiguration GetFormationConfiguration() {
			return this;
		}

		// FORMATION CONFIGURATION IMPLEMENTATION
		protected override bool CheckSupport(int slotCount) {
			return true;
		}

		protected override void SetupPositions(int slotCount) {
			m_slotCount = slotCount;
			m_joinOrderCharaIndexList.Clear();
			for (int slotIndex = 0;
				 slotIndex < m_slotCount;
				 slotIndex ++)
			{
				PositionCharacterData charaData = GetPositionCharaData(slotIndex);
				charaData.position = new Vector3(0.0f, 0.0f, 0.0f);
				// One -1 placeholder per slot, so the translation step can write entries by index.
				m_joinOrderCharaIndexList.Add(-1);
			}

			SetFormationPosition(Vector3.zero, false);
			SetFormationPositionOffset(Vector3.zero);
		}

		protected override void ConfigureFormationTrigger() {
			m_formationTriggerSize.Set(sizeModifier.x, sizeModifier.y, 0.0f);
			// The box size comes only from sizeModifier; the y offset puts its bottom edge at
			// offsetModifier.y.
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

				float       distance    = 0.0f;
				// Zero-length placeholder joints owned by the lower slot; ConfigureDistanceJoint
				// later sets their target and length.
				Joint2D     newJoint    = PhysicsUtility.CreateDistanceJoint(gameobject1, gameobject2.transform.GetComponent<Rigidbody2D>(), distance, Vector2.zero, Vector2.zero, true);
				AddAdditionalCharaJoint(slotIndex, newJoint);
			}
		}

		protected override void TranslatePhysicsSlotToOtherFormation(IFormation previousFormation) {
			base.TranslatePhysicsSlotToOtherFormation(previousFormation);

			// Chains each base character i with slot i plus the base count, then links those slots
			// back to base i + 1.
			if (previousFormation.GetFormationID() == StandardFormation.STANDARD_FORMATION_ID) {
				StandardConfiguration standarConfiguration = previousFormation.GetFormationConfiguration() as StandardConfiguration;
				int baseCharaCount      = standarConfiguration.GetBaseCharaCount();
				int orderCharaIndex     = 0;

				for (int charaIndex1 = 0;
					 charaIndex1 < baseCharaCount;
					 charaIndex1++)
				{
					int charaIndex2         = charaIndex1 + baseCharaCount;
					// For example, with a base of 3 and 5 slots, the order becomes 0, 3, 1, 4, 2,
					// with joints 0-3 and 1-4.
					m_joinOrderCharaIndexList[orderCharaIndex++] = charaIndex1;

					if (charaIndex2 < m_slotCount) {
						ConfigureDistanceJoint(charaIndex1, charaIndex2);
						m_joinOrderCharaIndexList[orderCharaIndex++] = charaIndex2;
					}
				}

				int topCharaCount       = standarConfiguration.GetTopCharaCount();
				int totalSlotCount      = baseCharaCount + topCharaCount;
				// An odd total means the last slot has no joint of its own; with 5 slots, joints
				// exist only for slots 0 to 3.
				bool connectSlotAtStart = (totalSlotCount & 0x1) != 0;

				for (int charaIndex1 = baseCharaCount;
					 charaIndex1 < totalSlotCount;
					 charaIndex1++)
				{
					int charaIndex2         = charaIndex1 - baseCharaCount + 1;
					if (charaIndex2 < baseCharaCount) {

						// With the example above, slot 3 links to 1, and the last slot 4 is
						// reached through slot 2's joint, which closes the chain 0-3-1-4-2.
						if (connectSlotAtStart && charaIndex1 == totalSlotCount - 1) {
							ConfigureDistanceJoint(charaIndex2, charaIndex1);
						}
						else {
							ConfigureDistanceJoint(charaIndex1, charaIndex2);
						}
					}
				}
			}
			else {
				// Any other previous formation gives a straight chain in slot order.
				m_joinOrderCharaIndexList[0] = 0;
				for (int charaIndex = 0;
					 charaIndex < m_slotCount - 1;
					 charaIndex ++)
				{
					ConfigureDistanceJoint(charaIndex, charaIndex + 1);
					m_joinOrderCharaIndexList[charaIndex + 1] = charaIndex + 1;
				}
			}

			// Joints are enabled only once all of them have been re-targeted.
			EnableAllConstraints();
		}

		private void ConfigureDistanceJoint(int charaIndex1, int charaIndex2) {
			// Uses the first additional joint of charaIndex1, so that slot must be one that
			// CreateConstraints gave a joint.
			DistanceJoint2D distanceJoint = GetAdditionalCharaJointList(charaIndex1)[0] as DistanceJoint2D;

			Transform       transform2 = m_physicsSlotList[charaIndex2].transform;

			distanceJoint.connectedBody     = transform2.GetComponent<Rigidbody2D>();

			distanceJoint.distance          = charaGap;
		}
	}


}
