/*
 * Builds a fixed eight-slot glide formation for 2D physics characters. SetupPositions fills each
 * slot's target pose from the inspector vectors, mirroring chara3Pos, chara5Pos and chara7Pos
 * across x = 0 for slots 1, 4 and 6, and records the bounding box of every point in m_triggerMin
 * and m_triggerMax. ConfigureFormationTrigger then sizes the box trigger from that box.
 * CreateConstraints sets the masses and links the slots with springs whose rest lengths come from
 * the same setup positions, so SetupPositions must run before both.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class GlideConfiguration : FormationConfigurationWrapper, IFormationConfiguration
    {
        [Header("Glide Formation")]
        public Vector2 chara0Pos;
        public Vector2 chara2Pos;
        public Vector2 chara3Pos;
        public Vector2 chara5Pos;
        public Vector2 chara7Pos;
        public float charaMass;

        [Header("Chara Constraints")]
        public float dampingRatio;
        public float frequency;

        /// <summary>
        /// Running bounds of the slot positions, seeded with chara0Pos and widened by
        /// UpdateTriggerMin and UpdateTriggerMax; they hold meaningful values only after
        /// SetupPositions.
        /// </summary>
        private Vector2 m_triggerMin;
        private Vector2 m_triggerMax;
        /// <summary>
        /// Slot count recorded in SetupPositions; CreateConstraints loops up to it when setting
        /// masses.
        /// </summary>
        private int m_slotCount;

        [Header("Brigade")]
        public Vector2 sizeModifier = new Vector2();
        public Vector2 offsetModifier = new Vector2();

        public bool RotateCharaPositionOnActivation()
        {
            // Chara Glide should not rotate
            return false;
        }

        protected override void CustomizeInterpolatorRuntimeParameters()
        {
            // Gravity correction breaks the formation constraint
            m_interpolatorRuntimeParameters.applyGravityCorrection = false;
        }

        protected override IFormationConfiguration GetFormationConfiguration()
        {
            return this;
        }

        protected override bool CheckSupport(int slotCount)
        {
            // Only support for 8 characters
            return 8 == slotCount;
        }

        protected override void SetupPositions(int slotCount)
        {
            m_slotCount = slotCount;
            PositionCharacterData playerDataPosition = GetPositionCharaData(0);
            playerDataPosition.position = chara0Pos;
            playerDataPosition.rotation = Quaternion.identity;
            // Seeding both bounds with the first point, rather than with zero, keeps the box from
            // always including the formation origin.
            m_triggerMin = chara0Pos;
            m_triggerMax = chara0Pos;

            playerDataPosition = GetPositionCharaData(2);
            playerDataPosition.position = chara2Pos;
            playerDataPosition.rotation = Quaternion.identity;
            UpdateTriggerMin(playerDataPosition.position);
            UpdateTriggerMax(playerDataPosition.position);

            playerDataPosition = GetPositionCharaData(1);
            // Slot 1 mirrors slot 3 across x = 0, so chara3Pos (1.2, 0.5) puts slot 1 at (-1.2,
            // 0.5); Set writes into the stored object because position is a field, not a property.
            playerDataPosition.position.Set(-chara3Pos.x, chara3Pos.y, 0f);
            playerDataPosition.rotation = Quaternion.identity;
            UpdateTriggerMin(playerDataPosition.position);
            UpdateTriggerMax(playerDataPosition.position);

            playerDataPosition = GetPositionCharaData(3);
            playerDataPosition.position = chara3Pos;
            playerDataPosition.rotation = Quaternion.identity;
            UpdateTriggerMin(playerDataPosition.position);
            UpdateTriggerMax(playerDataPosition.position);

            playerDataPosition = GetPositionCharaData(4);
            playerDataPosition.position.Set(-chara5Pos.x, chara5Pos.y, 0f);
            playerDataPosition.rotation = Quaternion.identity;
            UpdateTriggerMin(playerDataPosition.position);
            UpdateTriggerMax(playerDataPosition.position);

            playerDataPosition = GetPositionCharaData(5);
            playerDataPosition.position = chara5Pos;
            playerDataPosition.rotation = Quaternion.identity;
            UpdateTriggerMin(playerDataPosition.position);
            UpdateTriggerMax(playerDataPosition.position);

            playerDataPosition = GetPositionCharaData(6);
            playerDataPosition.position.Set(-chara7Pos.x, chara7Pos.y, 0f);
            playerDataPosition.rotation = Quaternion.identity;
            UpdateTriggerMin(playerDataPosition.position);
            UpdateTriggerMax(playerDataPosition.position);

            playerDataPosition = GetPositionCharaData(7);
            playerDataPosition.position = chara7Pos;
            playerDataPosition.rotation = Quaternion.identity;
            UpdateTriggerMin(playerDataPosition.position);
            UpdateTriggerMax(playerDataPosition.position);

            SetFormationPosition(Vector3.zero, false);
            SetFormationPositionOffset(Vector3.zero);
        }

        protected override void ConfigureFormationTrigger()
        {
            // The box spans the slot bounds plus sizeModifier, and offsetY puts its top edge at
            // m_triggerMax.y + offsetModifier.y, so extra height grows downward. Example: bounds y
            // from -1 to 2 with sizeModifier.y 0.5 give a height of 3.5 and offsetY 2 - 1.75 =
            // 0.25. Horizontally the box is centred on the formation origin, shifted only by
            // offsetModifier.x.
            float triggerSizeX = m_triggerMax.x - m_triggerMin.x + sizeModifier.x;
            float triggerSizeY = m_triggerMax.y - m_triggerMin.y + sizeModifier.y;
            float offsetY = m_triggerMax.y - triggerSizeY * 0.5f + offsetModifier.y;

            m_formationTriggerSize.Set(triggerSizeX, triggerSizeY, 0f);
            m_formationTriggerOffset.Set(offsetModifier.x, offsetY, 0f);
        }

        protected override void CreateFormationPhysics()
        {
            m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
        }

        /// <summary>
        /// Links two slots with a spring whose rest length is their distance in the setup layout,
        /// then registers it through AddCharaCharaJoint; a pair with an index past the end of
        /// slotGOList is silently skipped.
        /// </summary>
        private void AddJoint2D(GameObject[] slotGOList, int index0, int index2)
        {
            if (index0 < slotGOList.Length && index2 < slotGOList.Length)
            {
                GameObject idle = slotGOList[index0];
                GameObject last = slotGOList[index2];
                float distanceBetweenChara = (GetPositionCharaData(index0).position - GetPositionCharaData(index2).position).magnitude;

                Joint2D springJoint = PhysicsUtility.CreateSpringJoint(idle, last.transform.GetComponent<Rigidbody2D>(), frequency, dampingRatio, distanceBetweenChara);
                AddCharaCharaJoint(index0, index2, springJoint, distanceBetweenChara);
            }
        }

        protected override void CreateConstraints()
        {
            // Set the mass of each unit
            for (int slotGOindex = 0; slotGOindex < m_slotCount; ++slotGOindex)
            {
                // Mass is applied to the first m_slotCount bodies, so m_physicsSlotList must hold
                // at least that many entries.
                Rigidbody2D rb = m_physicsSlotList[slotGOindex].GetComponent<Rigidbody2D>();
                rb.mass = charaMass;
            }

            // Slot 2 is joined to all seven other slots as a hub, while the remaining pairs form
            // the closed ring 0-1-4-6-7-5-3-0, so every other slot has a spring to slot 2 and to
            // two ring neighbours.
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
        /// Keeps the smaller coordinate on each axis independently, so the minimum may combine x
        /// and y from different points; the Vector3 positions convert implicitly and drop z.
        /// </summary>
        private void UpdateTriggerMin(Vector2 point)
        {
            m_triggerMin.x = (point.x < m_triggerMin.x) ? point.x : m_triggerMin.x;
            m_triggerMin.y = (point.y < m_triggerMin.y) ? point.y : m_triggerMin.y;
        }

        private void UpdateTriggerMax(Vector2 point)
        {
            m_triggerMax.x = (point.x > m_triggerMax.x) ? point.x : m_triggerMax.x;
            m_triggerMax.y = (point.y > m_triggerMax.y) ? point.y : m_triggerMax.y;
        }
    }
}
