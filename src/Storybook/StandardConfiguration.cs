/*
 * Lays out a two-row formation for any slot count. The lower row takes the larger half, the upper
 * row takes the rest, and each row is centred on x = 0. CreateConstraints first sets per-row
 * masses on the slot bodies. It then chains each row and braces the rows with diagonals, using the
 * stored positions as spring rest lengths. The trigger box spans the base width and two row
 * heights.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class StandardConfiguration : FormationConfigurationWrapper, IFormationConfiguration
    {
        [Header("Standard Formation")]
        public float topCharaGap;
        public float baseCharaGap;
        public float height;
        public float topCharaMass;
        public float baseCharaMass;
        [Header("Chara Constraints")]
        public float dampingRatio;
        public float frequency;

        [Header("Brigade")]
        public Vector2 sizeModifier = Vector2.zero;
        public Vector2 offsetModifier = Vector2.zero;

        /// <summary>
        /// Filled by SetupPositions; CreateConstraints uses these counts to split slot indices into
        /// rows.
        /// </summary>
        private int m_topSlotCount;
        private int m_baseSlotCount;

        public int GetBaseCharaCount()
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
        /// Any slot count is accepted. A single slot leaves the top row empty.
        /// </summary>
        protected override bool CheckSupport(int slotCount)
        {
            return true;
        }

        protected override void SetupPositions(int slotCount)
        {
            // Integer halving gives the extra slot of an odd count to the base: 5 gives 2 on top
            // and 3 below, 6 gives 3 and 3.
            m_topSlotCount = slotCount / 2;
            m_baseSlotCount = slotCount - m_topSlotCount;

            float baseXStart = 0f;
            float baseGap = 0f;
            if (m_baseSlotCount > 1)
            {
                // Three base slots with gap 2 span 4 units, start at -2 and sit at -2, 0 and 2.
                // With one base slot, start and gap stay zero.
                float bottomWidth = (m_baseSlotCount - 1) * baseCharaGap;
                baseXStart = -bottomWidth * 0.5f;
                baseGap = bottomWidth / (m_baseSlotCount - 1);
            }
            // bottom chara
            for (int i = 0; i < m_baseSlotCount; ++i)
            {
                PositionCharacterData characterData = GetPositionCharaData(i);
                characterData.position = new Vector3(baseXStart + (baseGap * i), 0f, 0f);
                characterData.rotation = Quaternion.identity;
            }

            float topXStart = 0f;
            float topGap = 0f;
            // A single top slot keeps zero start and gap and sits at x = 0; with none the loop
            // below does nothing.
            if (m_topSlotCount > 1)
            {
                float topWidth = (m_topSlotCount - 1) * topCharaGap;
                topXStart = -topWidth * 0.5f;
                topGap = topWidth / (m_topSlotCount - 1);
            }
            // top chara
            for (int i = 0; i < m_topSlotCount; ++i)
            {
                // Top slots take the indices right after the base, so top slot i is at index base
                // count + i.
                PositionCharacterData characterData = GetPositionCharaData(m_baseSlotCount + i);
                characterData.position = new Vector3(topXStart + (topGap * i), height, 0f);
                characterData.rotation = Quaternion.identity;
            }

            SetFormationPosition(Vector3.zero, false);
            SetFormationPositionOffset(Vector3.zero);
        }

        /// <summary>
        /// Trigger width is the base gap times the base count plus the modifier, and its height is
        /// two rows plus the modifier. With height 1 and no modifier, the box is 2 tall.
        /// </summary>
        protected override void ConfigureFormationTrigger()
        {
            // the trigger is computed according to the height around the spinning point
            m_formationTriggerSize.Set(baseCharaGap * m_baseSlotCount + sizeModifier.x, height * 2f + sizeModifier.y, 0f);
            // Half the height raises the box so its bottom edge starts at the base row, y = 0,
            // before the offset modifier is added.
            m_formationTriggerOffset.Set(offsetModifier.x, m_formationTriggerSize.y * 0.5f + offsetModifier.y, 0f);
        }

        protected override void CreateFormationPhysics()
        {
            // Uses the BoxCollider2D already on the formation object as the trigger; no extra body
            // is created.
            m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
        }

        /// <summary>
        /// The bounds check lets the diagonal loop ask for top slots that do not exist. With a
        /// five-entry slot list, the pair (1, 5) is skipped without error.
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

        /// <summary>
        /// Masses are set first, then the row chains, then the diagonals. Each spring's rest length
        /// comes from the stored layout positions, so SetupPositions must already have run.
        /// </summary>
        protected override void CreateConstraints()
        {
            // set characters' masses
            for (int i = 0; i < m_baseSlotCount; i++)
            {
                // Rows are told apart by index only: 0 to base count - 1 get the base mass, the
                // following top-count slots get the top mass.
                Rigidbody2D rbChara = m_physicsSlotList[i].GetComponent<Rigidbody2D>();
                rbChara.mass = baseCharaMass;
            }
            // top chara
            for (int i = m_baseSlotCount; i < m_baseSlotCount + m_topSlotCount; i++)
            {
                Rigidbody2D rbChara = m_physicsSlotList[i].GetComponent<Rigidbody2D>();
                rbChara.mass = topCharaMass;
            }

            // create charaX constraints

            // Chara level 0
            for (int i = 0; i < m_baseSlotCount - 1; ++i)
            {
                // Neighbouring base slots are joined at their layout distance, which equals
                // baseCharaGap.
                GameObject firstSlot = m_physicsSlotList[i];
                GameObject secondSlot = m_physicsSlotList[i + 1];
                Vector3 distance = GetPositionCharaData(i + 1).position - GetPositionCharaData(i).position;
                float distanceBetweenSlots = distance.magnitude;
                Joint2D newJoint = PhysicsUtility.CreateSpringJoint(firstSlot, secondSlot.transform.GetComponent<Rigidbody2D>(), frequency,
                        dampingRatio, distanceBetweenSlots, Vector2.zero, Vector2.zero);
                AddCharaCharaJoint(i, i + 1, newJoint, distanceBetweenSlots);
            }

            // Chara level 1
            for (int i = 0; i < m_topSlotCount - 1; ++i)
            {
                // Same chaining for the top row, with indices offset by the base count.
                int slotIndex = m_baseSlotCount + i;
                GameObject firstSlot = m_physicsSlotList[slotIndex];
                GameObject secondSlot = m_physicsSlotList[slotIndex + 1];
                Vector3 distance = GetPositionCharaData(slotIndex + 1).position - GetPositionCharaData(slotIndex).position;
                float distanceBetweenSlots = distance.magnitude;
                Joint2D newJoint = PhysicsUtility.CreateSpringJoint(firstSlot, secondSlot.transform.GetComponent<Rigidbody2D>(), frequency,
                        dampingRatio, distanceBetweenSlots, Vector2.zero, Vector2.zero);
                AddCharaCharaJoint(slotIndex, slotIndex + 1, newJoint, distanceBetweenSlots);
            }

            // diagonals
            for(int i = 0; i < m_baseSlotCount -1; ++i)
            {
                // For each base pair (i, i+1), this braces slot i to top slots i and i+1, and slot
                // i+1 to top slot i. With 6 slots, i = 0 gives (0,3), (0,4), (1,3) and i = 1 gives
                // (1,4), (1,5), (2,4).
                int firstBaseIndex = i;
                int secondTopIndex = i + m_baseSlotCount;
                int firstBaseNextIndex = firstBaseIndex + 1;
                int secondTopNextIndex = secondTopIndex + 1;

                AddDiagonalJoint2D(m_physicsSlotList, firstBaseIndex, secondTopIndex);
                AddDiagonalJoint2D(m_physicsSlotList, firstBaseIndex, secondTopNextIndex);
                AddDiagonalJoint2D(m_physicsSlotList, firstBaseNextIndex, secondTopIndex);
            }

            //final diagonal needed to close the diagonals in case of pair number of chara
            int charaCount = m_baseSlotCount + m_topSlotCount;
            // With an even count the rows are equal, and the last base slot still lacks a link to
            // the last top slot; for 6 slots this adds (2,5). With an odd count the top row is
            // shorter and its last slot is already braced.
            if(charaCount % 2 == 0)
            {
                int baseIndex = m_baseSlotCount - 1;
                int topIndex = charaCount - 1;
                AddDiagonalJoint2D(m_physicsSlotList, baseIndex, topIndex);
            }
        }
    }
}
