/*
 * Lays out an eight-character formation from five inspector positions and ties the characters
 * together with spring joints. SetupPositions places every slot, mirroring slots 1, 4 and 6 across
 * the y axis from slots 3, 5 and 7, and records a bounding box of all positions.
 * ConfigureFormationTrigger then sizes the trigger box from that bounding box. CreateConstraints
 * relies on the slot count stored by SetupPositions to set masses and then builds joints whose
 * rest lengths come from the set-up positions.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using Storybook;

namespace Storybook {
	[System.Serializable]
	public class CometConfiguration : FormationConfigurationWrapper, IFormationConfiguration {
		// GIZMOS
		[Header("Comet Formation")]
		[Tooltip("Position of the highest character")]
		public Vector2 chara0Pos;

		[Tooltip("Position of second character")]
		public Vector2 chara2Pos;

		[Tooltip("Position of third character, the first character will be specular to this")]
		public Vector2 chara3Pos;

		[Tooltip("Position of fifth character, the fourth character will be specular to this")]
		public Vector2 chara5Pos;

		[Tooltip("Position of seventh character, the sixth character will be specular to this")]
		public Vector2 chara7Pos;

		public float                charaMass;

		[Header("Chara Constraints")]
		public float                dampingRatio;

		public float                frequency;

		[Header("Brigade")]
		public Vector2              sizeModifier = new Vector2();

		public Vector2              offsetModifier = new Vector2();

		/// <summary>
		/// A 180 degree turn about Z, given to every slot in SetupPositions.
		/// </summary>
		private Quaternion          m_upsideDownRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);

		// CACHE
		private Vector2             m_triggerMin;
		/// <summary>
		/// Bounding box of all slot positions, seeded with chara0Pos and widened per slot; read
		/// only by ConfigureFormationTrigger.
		/// </summary>
		private Vector2             m_triggerMax;
		/// <summary>
		/// Stored by SetupPositions and used as the mass loop bound in CreateConstraints, so
		/// SetupPositions must run first.
		/// </summary>
		private int                 m_slotCount;

		// PUBLIC FUNCTIONS
		public bool RotateCharaPositionOnActivation() {
			return false;
		}

		// FORMATION CONFIGURATION WRAPPER
		protected override void CustomizeInterpolatorRuntimeParameters() {
			// Turns off gravity correction and formation position updates in the interpolator for
			// this formation.
			m_interpolatorRuntimeParameters.applyGravityCorrection      = false;
			m_interpolatorRuntimeParameters.updateFormationPosition     = false;
		}

		protected override IFormationConfiguration GetFormationConfiguration() {
			return this;
		}

		// FORMATION CONFIGURATION IMPLEMENTATION
		protected override bool CheckSupport(int slotCount) {
			// Only exactly eight slots are accepted, since SetupPositions and CreateConstraints
			// address slots 0 to 7 directly.
			return slotCount == 8;
		}

		protected override void SetupPositions(int slotCount) {
			m_slotCount = slotCount;
			// 0 top
			PositionCharacterData posCharaData = GetPositionCharaData(0);
			posCharaData.position       = chara0Pos;
			posCharaData.rotation       = m_upsideDownRotation;
			posCharaData.rotationBehaviour   = RotationSide.LEFT;
			// Both corners start at the first slot so that the min and max updates below produce a
			// true bounding box.
			m_triggerMin                = chara0Pos;
			m_triggerMax                = chara0Pos;

			// 2 chara tralle top
			posCharaData               = GetPositionCharaData(2);
			posCharaData.position      = chara2Pos;
			posCharaData.rotation      = m_upsideDownRotation;
			posCharaData.rotationBehaviour  = RotationSide.RIGHT;
			UpdateTriggerMin(posCharaData.position);
			UpdateTriggerMax(posCharaData.position);

			// 1 mirror of 3
			posCharaData               = GetPositionCharaData(1);
			// Slot 1 takes chara3Pos with its x negated, so it sits at the same height on the
			// opposite side.
			posCharaData.position.Set(-chara3Pos.x, chara3Pos.y, 0.0f);
			posCharaData.rotation      = m_upsideDownRotation;
			posCharaData.rotationBehaviour  = RotationSide.LEFT;
			UpdateTriggerMin(posCharaData.position);
			UpdateTriggerMax(posCharaData.position);

			// 3
			posCharaData               = GetPositionCharaData(3);
			posCharaData.position      = chara3Pos;
			posCharaData.rotation      = m_upsideDownRotation;
			posCharaData.rotationBehaviour  = RotationSide.RIGHT;
			UpdateTriggerMin(posCharaData.position);
			UpdateTriggerMax(posCharaData.position);

			// 4 mirror of 5
			posCharaData               = GetPositionCharaData(4);
			posCharaData.position.Set(-chara5Pos.x, chara5Pos.y, 0.0f);
			posCharaData.rotation      = m_upsideDownRotation;
			posCharaData.rotationBehaviour  = RotationSide.LEFT;
			UpdateTriggerMin(posCharaData.position);
			UpdateTriggerMax(posCharaData.position);

			// 5
			posCharaData               = GetPositionCharaData(5);
			posCharaData.position      = chara5Pos;
			posCharaData.rotation      = m_upsideDownRotation;
			posCharaData.rotationBehaviour  = RotationSide.LEFT;
			UpdateTriggerMin(posCharaData.position);
			UpdateTriggerMax(posCharaData.position);

			// 6 mirror of 7
			posCharaData               = GetPositionCharaData(6);
			posCharaData.position.Set(-chara7Pos.x, chara7Pos.y, 0.0f);
			posCharaData.rotation      = m_upsideDownRotation;
			posCharaData.rotationBehaviour  = RotationSide.RIGHT;
			UpdateTriggerMin(posCharaData.position);
			UpdateTriggerMax(posCharaData.position);

			// 7
			posCharaData               = GetPositionCharaData(7);
			posCharaData.position      = chara7Pos;
			posCharaData.rotation      = m_upsideDownRotation;
			posCharaData.rotationBehaviour  = RotationSide.RIGHT;
			UpdateTriggerMin(posCharaData.position);
			UpdateTriggerMax(posCharaData.position);

			// Formation position and offset are reset to zero after the slots are placed.
			SetFormationPosition(Vector3.zero, false);
			SetFormationPositionOffset(Vector3.zero);
		}

		protected override void ConfigureFormationTrigger() {
			// The extents come from the bounding box; for example, a min y of -2 and a max y of 3
			// give a height of 5.
			float magnitudeYSide = m_triggerMax.y - m_triggerMin.y;
			float magnitudeXSide = m_triggerMax.x - m_triggerMin.x;

			// sidemodifier making it symmetric on the x
			float sizeX          = magnitudeXSide + sizeModifier.x;
			float sizeY          = magnitudeYSide + sizeModifier.y;

			// add or subtract the difference between final size and old size like a lean, being 0 they are the same
			float offsetY        = (m_triggerMax.y - (sizeY*0.5f)) + offsetModifier.y;

			m_formationTriggerSize.Set(sizeX, sizeY, 0.0f);
			// The horizontal offset comes only from offsetModifier.x, not from the bounding box
			// centre.
			m_formationTriggerOffset.Set(offsetModifier.x, offsetY, 0.0f);
		}

		protected override void CreateFormationPhysics() {
			// Reuses a BoxCollider2D already on the formation object rather than adding one.
			m_formationTrigger  = m_formationGameObject.GetComponent<BoxCollider2D>();
		}

		private void AddJoint2D(GameObject[] slotGOList,
		                        int          index0,
		                        int          index2)
		{
			// Indices are checked only against the upper bound of the slot array; a pair outside
			// it is skipped silently.
			if (index0 < slotGOList.Length && index2 < slotGOList.Length) {
				GameObject chara0Gameobject = slotGOList[index0];
				GameObject chara2Gameobject = slotGOList[index2];

				Vector2   pos0              = GetPositionCharaData(index0).position;
				Vector2   pos2              = GetPositionCharaData(index2).position;
				// The spring's rest length is the set-up distance between the two slots, so the
				// formation relaxes back to the inspector layout.
				float     distance          = (pos0 - pos2).magnitude;

				Joint2D newJoint = PhysicsUtility.CreateSpringJoint(chara0Gameobject,
																	chara2Gameobject.transform.GetComponent<Rigidbody2D>(),
																	frequency,
																	dampingRatio,
																	distance,
																	Vector2.zero,
																	Vector2.zero);

				// The same distance is recorded alongside the joint under the index pair.
				AddCharaCharaJoint(index0, index2, newJoint, distance);
			}
		}

		protected override void CreateConstraints() {
			for (int slotIndex = 0;
				 slotIndex < m_slotCount;
				 slotIndex++)
			{
				Rigidbody2D rb = m_physicsSlotList[slotIndex].GetComponent<Rigidbody2D>();
				// Every slot gets the same charaMass before the joints are attached.
				rb.mass = charaMass;
			}

			// Fourteen springs are created; slot 2 joins every other slot, which gives the
			// formation a central hub.
			AddJoint2D(m_physicsSlotList, 0, 1);
			AddJoint2D(m_physicsSlotList, 0, 2);
			AddJoint2D(m_physicsSlotList, 0, 3);

			AddJoint2D(m_physicsSlotList, 1, 4);

			AddJoint2D(m_physicsSlotList, 2, 1);
			AddJoint2D(m_physicsSlotList, 2, 3);
			AddJoint2D(m_physicsSlotList, 2, 4);
			AddJoint2D(m_physicsSlotList, 2, 6);
			AddJoint2D(m_physicsSlotList, 2, 7);

			AddJoint2D(m_physicsSlotList, 2, 5);

			AddJoint2D(m_physicsSlotList, 3, 5);

			AddJoint2D(m_physicsSlotList, 4, 6);

			AddJoint2D(m_physicsSlotList, 6, 7);

			AddJoint2D(m_physicsSlotList, 7, 5);
		}

		/// <summary>
		/// Lowers each component of the minimum independently, so x and y may come from different
		/// slots.
		/// </summary>
		private void UpdateTriggerMin(Vector2 point) {
			m_triggerMin.x = point.x < m_triggerMin.x ? point.x : m_triggerMin.x;
			m_triggerMin.y = point.y < m_triggerMin.y ? point.y : m_triggerMin.y; 
		}

		private void UpdateTriggerMax(Vector2 point) {
			m_triggerMax.x = point.x > m_triggerMax.x ? point.x : m_triggerMax.x;
			m_triggerMax.y = point.y > m_triggerMax.y ? point.y : m_triggerMax.y; 
		}
	}
}
