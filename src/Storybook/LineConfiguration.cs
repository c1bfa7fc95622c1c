/*
 * Lays the characters out in a horizontal line centred on the formation origin and links each
 * neighbouring pair with a spring. SetupPositions stores the slot count and gap that
 * ConfigureFormationTrigger and CreateConstraints later read, so it has to run first.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class LineConfiguration : FormationConfigurationWrapper, IFormationConfiguration
    {
        [Header("Line Formation")]
        public float charaGap;

        [Header("Chara Constraints")]
        public float dampingRatio;
        public float frequency;

        private float m_distanceBetweenChara;
        private int m_slotCount;
        
        [Header("Brigade parameters")]
        public Vector2 sizeModifier = new Vector2();
        public Vector2 offsetModifier = new Vector2();

        public bool RotateCharaPositionOnActivation()
        {
            // Chara Line should rotate
            return true;
        }

        public float GetDistanceBetweenChara()
        {
            return m_distanceBetweenChara;
        }

        protected override IFormationConfiguration GetFormationConfiguration()
        {
            return this;
        }

        protected override bool CheckSupport(int slotCount)
        {
            return true;
        }

        protected override void SetupPositions(int slotCount)
        {
            m_slotCount = slotCount;
            // The slots are spread over (n - 1) gaps starting at minus half that span: 4 slots
            // with a gap of 1 land at x -1.5, -0.5, 0.5 and 1.5.
            float lineSize = (m_slotCount - 1) * charaGap;
            float minPos = (- lineSize * 0.5f);

            // Compute position
            m_distanceBetweenChara = charaGap;
            for (int i = 0; i < m_slotCount; ++i)
            {
                PositionCharacterData playerDataPosition = GetPositionCharaData(i);
                playerDataPosition.position = new Vector3(minPos + m_distanceBetweenChara * i, 0.0f, 0.0f);
            }

            SetFormationPosition(Vector3.zero, false);
            SetFormationPositionOffset(Vector3.zero);
        }

        protected override void ConfigureFormationTrigger()
        {
            // Width counts n gaps, one more than the line spans, plus sizeModifier.x; height is
            // sizeModifier.y alone, and the half-height offset puts the box bottom at
            // offsetModifier.y.
            m_formationTriggerSize.Set((charaGap * m_slotCount) + sizeModifier.x, sizeModifier.y, 0f);
            m_formationTriggerOffset.Set(offsetModifier.x, m_formationTriggerSize.y * 0.5f + offsetModifier.y, 0f);
        }

        protected override void CreateFormationPhysics()
        {
            m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
        }

        protected override void CreateConstraints()
        {
            // n slots give n - 1 springs, each with rest length charaGap; a single slot gets none.
            for (int i = 0; i < m_slotCount - 1; ++i)
            {
                GameObject idle = m_physicsSlotList[i];
                GameObject target = m_physicsSlotList[i + 1];
                float distanceBetweenChara = GetDistanceBetweenChara();

                Joint2D springJoint = PhysicsUtility.CreateSpringJoint(idle, target.transform.GetComponent<Rigidbody2D>(), frequency, dampingRatio, distanceBetweenChara);
                AddCharaCharaJoint(i, i + 1, springJoint, distanceBetweenChara);
            }
        }
    }
}
