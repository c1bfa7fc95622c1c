/*
 * Lays out a pyramid formation of at least five characters: a base row of four slots, a middle row
 * with all but one of the rest, and one summit slot above the centre. Positions are stored first
 * and then reused as rest lengths for spring joints, so the joints hold the layout spacing. The
 * trigger box spans the base width and three layer heights. Character joints are built only for
 * seven- or eight-character pyramids, each with its own fixed diagonal pattern.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class PyramidConfiguration : FormationConfigurationWrapper, IFormationConfiguration
    {
        [Header("Pyramid Formation")]
        public float topCharaGap;
        public float baseCharaGap;
        public float height;
        [Header("Chara Constraints")]
        public float dampingRatio;
        public float frequency;

        [Header("Brigade parameters")]
        public Vector2 sizeModifier = Vector2.zero;
        public Vector2 offsetModifier = Vector2.zero;

        /// <summary>
        /// Set by SetupPositions; both getters return zero until then.
        /// </summary>
        private int m_topSlotCount;
        private int m_baseSlotCount;

        public int GetBasaCharaCount()
        {
            return m_baseSlotCount;
        }

        public int GetTopCharaCount()
        {
            return m_topSlotCount;
        }

        public bool RotateCharaPositionOnActivation()
        {
            return true;
        }

        protected override IFormationConfiguration GetFormationConfiguration()
        {
            return this;
        }

        /// <summary>
        /// Five is the smallest count that fills the four base slots and the summit; at five the
        /// middle row is empty.
        /// </summary>
        protected override bool CheckSupport(int slotCount)
        {
            return slotCount >= 5;
        }

        protected override void SetupPositions(int slotCount)
        {
            // The base is fixed at four. With 7 characters the middle row gets 7 - 4 - 1 = 2
            // slots, with 8 it gets 3, and the last index is the summit.
            m_baseSlotCount = 4;
            m_topSlotCount = slotCount - m_baseSlotCount - 1;

            float baseXStart = 0f;
            float baseGap = 0f;
            if (m_baseSlotCount > 1)
            {
                // Slots are centred on x = 0. Four base slots with a gap of 1 span 3 units, start
                // at -1.5 and sit at -1.5, -0.5, 0.5 and 1.5. The gap recomputed from the width
                // equals the configured gap.
                float baseWidth = (m_baseSlotCount - 1) * baseCharaGap;
                baseXStart = -baseWidth * 0.5f;
                baseGap = baseWidth / (m_baseSlotCount - 1);
            }
            // base chara
            for (int i = 0; i < m_baseSlotCount; ++i)
            {
                PositionCharacterData characterData = GetPositionCharaData(i);
                characterData.position = new Vector3(baseXStart + (baseGap * i), 0f, 0f);
                characterData.rotation = Quaternion.identity;
            }

            float topXStart = 0f;
            float topGap = 0f;
            // With a single middle slot, start and gap stay zero and the slot sits at x = 0. With
            // none, the loop below is skipped.
            if (m_topSlotCount > 1)
            {
                float topWidth = (m_topSlotCount - 1) * topCharaGap;
                topXStart = -topWidth * 0.5f;
                topGap = topWidth / (m_topSlotCount - 1);
            }
            // top chara
            for (int i = 0; i < m_topSlotCount; ++i)
            {
                // Middle-row slots take indices right after the base, so they run from 4 to
                // slotCount - 2 at the configured height.
                PositionCharacterData characterData = GetPositionCharaData(m_baseSlotCount + i);
                characterData.position = new Vector3(topXStart + (topGap * i), height, 0f);
                characterData.rotation = Quaternion.identity;
            }

            // summit
            PositionCharacterData summitData = GetPositionCharaData(slotCount - 1);
            // The summit is at twice the layer height above x = 0. Because it takes slotCount - 1,
            // it always follows the middle row.
            summitData.position = new Vector3(0f, height * 2f, 0f);
            summitData.rotation = Quaternion.identity;

            SetFormationPosition(Vector3.zero, false);
            SetFormationPositionOffset(Vector3.zero);
        }

        /// <summary>
        /// Trigger width is the base gap times four plus the size modifier, and its height is three
        /// layers plus the modifier. With gap 1, height 1 and no modifier, the box is 4 by 3.
        /// </summary>
        protected override void ConfigureFormationTrigger()
        {
            // the trigger is computed according to the height around the spinning point
            m_formationTriggerSize.Set(baseCharaGap * m_baseSlotCount + sizeModifier.x, height * 3 + sizeModifier.y, 0f);
            // Lifting the box by half its height puts its bottom edge at the base row, y = 0,
            // before the offset modifier. With height 1 the centre is at y = 1.5.
            m_formationTriggerOffset.Set(offsetModifier.x, m_formationTriggerSize.y * 0.5f + offsetModifier.y, 0f);
        }

        protected override void CreateFormationPhysics()
        {
            // Uses the BoxCollider2D already on the formation object as the trigger; no extra
            // physics body is created.
            m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
        }

        /// <summary>
        /// Adds one spring whose rest length is the distance between the two laid-out positions.
        /// Pairs with an index past the slot list are skipped without error.
        /// </summary>
        private void AddDiagonalJoint2D(GameObject[] slotGOList, int baseIndex, int topIndex)
        {
            if (baseIndex < slotGOList.Length && topIndex < slotGOList.Length)
            {
                GameObject firstSlot = slotGOList[baseIndex];
                GameObject secondSlot = slotGOList[topIndex];
                float distanceBetweenSlots = (GetPositionCharaData(baseIndex).position - GetPositionCharaData(topIndex).position).magnitude;
                Joint2D newJoint = PhysicsUtility.CreateSpringJoint(firstSlot, secondSlot.transform.GetComponent<Rigidbody2D>(), frequency,
                        dampingRatio, distanceBetweenSlots, Vector2.zero, Vector2.zero);
                AddCharaCharaJoint(baseIndex, topIndex, newJoint, distanceBetweenSlots);
            }
        }

        protected override void CreateConstraints()
        {
            // Rebuilds the full count from the stored rows: four base slots, the middle row and
            // one summit.
            int brigadeSize = m_baseSlotCount + m_topSlotCount + 1;
            // Any other size, including five and six, gets no character joints at all.
            if(brigadeSize == 7 || brigadeSize == 8)
            {
                // Chara level 0
                for (int charaIndex = 0; charaIndex < m_baseSlotCount - 1; ++charaIndex)
                {
                    // Chains neighbouring base slots 0-1, 1-2 and 2-3 at their layout distance,
                    // which equals baseCharaGap.
                    GameObject firstSlot = m_physicsSlotList[charaIndex];
                    GameObject secondSlot = m_physicsSlotList[charaIndex+1];
                    float distanceBetweenSlots = (GetPositionCharaData(charaIndex+1).position - GetPositionCharaData(charaIndex).position).magnitude;
                    Joint2D newJoint = PhysicsUtility.CreateSpringJoint(firstSlot, secondSlot.transform.GetComponent<Rigidbody2D>(), frequency,
                        dampingRatio, distanceBetweenSlots, Vector2.zero, Vector2.zero);
                    AddCharaCharaJoint(charaIndex, charaIndex + 1, newJoint, distanceBetweenSlots);
                }

                // Chara level 1
                for (int charaIndex = 0; charaIndex < m_topSlotCount - 1; ++charaIndex)
                {
                    // Middle-row indices start after the base. Seven characters chain slot 4 to 5;
                    // eight chain 4-5 and 5-6.
                    int slotIndex = charaIndex + m_baseSlotCount;
                    GameObject firstSlot = m_physicsSlotList[slotIndex];
                    GameObject secondSlot = m_physicsSlotList[slotIndex + 1];
                    float distanceBetweenSlots = (GetPositionCharaData(slotIndex + 1).position - GetPositionCharaData(slotIndex).position).magnitude;
                    Joint2D newJoint = PhysicsUtility.CreateSpringJoint(firstSlot, secondSlot.transform.GetComponent<Rigidbody2D>(), frequency,
                        dampingRatio, distanceBetweenSlots, Vector2.zero, Vector2.zero);
                    AddCharaCharaJoint(slotIndex, slotIndex + 1, newJoint, distanceBetweenSlots);
                }

                // 7 character pyramid constraints
                if(brigadeSize == 7)
                {
                    // Slot 4 braces onto base slots 0, 1 and 2, slot 5 onto 1, 2 and 3, and both
                    // brace the summit at 6.
                    AddDiagonalJoint2D(m_physicsSlotList, 0, 4);
                    AddDiagonalJoint2D(m_physicsSlotList, 1, 4);
                    AddDiagonalJoint2D(m_physicsSlotList, 1, 5);
                    AddDiagonalJoint2D(m_physicsSlotList, 2, 4);
                    AddDiagonalJoint2D(m_physicsSlotList, 2, 5);
                    AddDiagonalJoint2D(m_physicsSlotList, 3, 5);
                    AddDiagonalJoint2D(m_physicsSlotList, 4, 6);
                    AddDiagonalJoint2D(m_physicsSlotList, 5, 6);
                }
                else
                {
                    // Each middle slot braces onto the two base slots under it (4 on 0 and 1, 5 on
                    // 1 and 2, 6 on 2 and 3), and all three brace the summit at 7.
                    AddDiagonalJoint2D(m_physicsSlotList, 0, 4);
                    AddDiagonalJoint2D(m_physicsSlotList, 1, 4);
                    AddDiagonalJoint2D(m_physicsSlotList, 1, 5);
                    AddDiagonalJoint2D(m_physicsSlotList, 2, 5);
                    AddDiagonalJoint2D(m_physicsSlotList, 2, 6);
                    AddDiagonalJoint2D(m_physicsSlotList, 3, 6);
                    AddDiagonalJoint2D(m_physicsSlotList, 4, 7);
                    AddDiagonalJoint2D(m_physicsSlotList, 5, 7);
                    AddDiagonalJoint2D(m_physicsSlotList, 6, 7);
                }
            }
        }
    }
}
