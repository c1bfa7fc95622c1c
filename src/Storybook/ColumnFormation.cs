/*
 * Runs the column formation, where characters stand stacked from slot 0 upward, on top of the
 * shared FormationWrapper machinery. Activation is refused if the current formation is hanging or
 * a downward box cast above the formation hits something blocking. ActivateFormationStart clears
 * the broken state, and ActivateFormationComplete breaks the column at once if it came out too
 * short. While active, a fixed-step check aborts a transition that hits a ceiling, and a per-frame
 * check breaks a column that leans too long; after a break m_brokenTime grows until NeedReset
 * reports true.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class ColumnFormation : FormationWrapper, IFormation
    {
        [Header("Column")]
        private static string COLUMN_FORMATION_NAME = "ColumnFormation";
        public static ObjectId COLUMN_FORMATION_ID = new ObjectId(COLUMN_FORMATION_NAME, ObjectId.Usage.Animator);
        /// <summary>
        /// Maximum lean in degrees from straight up; angleThresholdTime is how many seconds the
        /// lean may exceed it, and resetAfterTime is how long a broken column waits before
        /// NeedReset.
        /// </summary>
        public float angleThreshold;
        public float angleThresholdTime;
        public float resetAfterTime;
        [Tooltip("OneWay layer to disable the ceil check on transition")]
        public LayerMask oneWayLayer;
        /// <summary>
        /// Set by every break path and cleared only in ActivateFormationStart; m_outsideAngleTime
        /// counts consecutive seconds over angleThreshold.
        /// </summary>
        private bool m_formationBroken;
        private float m_brokenTime;
        private float m_outsideAngleTime;

        public ColumnController columnController = new ColumnController();
        public ColumnConfiguration columnConfiguration = new ColumnConfiguration();
        public ColumnAudioInput columnAudioInput = new ColumnAudioInput();
        public ColumnEffectInput columnEffectInput = new ColumnEffectInput();

        public ColumnFormation()
        {
            SetFormationName(COLUMN_FORMATION_NAME);
            m_formationConfiguration = columnConfiguration;
            m_formationController = columnController;
            m_formationAudioInput = columnAudioInput;
            m_formationEffectInput = columnEffectInput;
        }

        public bool IsInTargetShape()
        {
            return !m_formationBroken;
        }

        public bool IsActivationRequest()
        {
            return Brigade.BrigadeInputManager.ColumnActivation;
        }

        public bool IsFormationOnGround()
        {
            // Only slot 0, the base of the stack, decides whether the column is grounded.
            if (m_slotList[0].IsOnGround)
                return true;
            return false;
        }

        public bool NeedReset()
        {
            return m_brokenTime >= resetAfterTime;
        }

        //the trigger collider can detect ceil
        protected override void RunTimeIntegrityCheckFixedUpdate()
        {
            // The last slot is the top of the stack. Touching a ceiling mid-transition aborts the
            // build unless the trigger overlaps oneWayLayer; setting m_brokenTime straight to
            // resetAfterTime makes NeedReset true without waiting.
            var lastChara = m_slotList[m_slotList.Count - 1];
            if (m_isInTransition && (lastChara.IsOnCeil && 
                                     !m_formationConfiguration.FormationTrigger.IsTouchingLayers(oneWayLayer.value)))
            {
                m_formationInterpolator.enabled = false;
                m_isInTransition = false;
                BreakFormation();
                m_formationBroken = true;
                m_brokenTime = resetAfterTime;
            }
        }
        
        protected override void RunTimeIntegrityCheck()
        {
            if (!m_formationBroken)
            {
                // Example: with angleThreshold 30 and angleThresholdTime 0.5, a column leaning 40
                // degrees breaks after more than 0.5 seconds; one frame back within 30 degrees
                // restarts the count from zero.
                var tip = m_slotList[m_slotList.Count - 1].transform.position - m_slotList[0].transform.position;
                var angle = Vector3.Angle(Vector3.up, tip);
                if (angle > angleThreshold)
                {
                    m_outsideAngleTime += Time.deltaTime;
                }
                else
                {
                    m_outsideAngleTime = 0f;
                }

                if(m_outsideAngleTime > angleThresholdTime)
                {
                    BreakFormation();
                    m_outsideAngleTime = 0f;
                    m_formationBroken = true;
                }
            }
            // Not an else, so a break made just above starts the timer in the same frame.
            if (m_formationBroken)
            {
                m_brokenTime += Time.deltaTime;
            }
        }
        
        public void ActivateFormationComplete()
        {
            var tip = m_slotList[m_slotList.Count - 1].transform.position - m_slotList[0].transform.position;
            // One height gap per pair of neighbours: with 4 characters and a gap of 1, height is
            // 3, so the top must end at least 2.7 from the base or the column breaks and is ready
            // to reset at once.
            var height = columnConfiguration.charaHeightGap * (m_slotList.Count - 1);
            if (tip.magnitude < height * 0.9f)
            {
                m_isInTransition = false;
                BreakFormation();
                m_formationBroken = true;
                m_brokenTime = resetAfterTime;                
            }
            else
            {
                base.ActivateFormationComplete();
            }
        }
        
        public void ActivateFormationStart(IFormation previousFormation, float time = -1.0f)
        {
            m_formationBroken = false;
            m_brokenTime = 0.0f;

            base.ActivateFormationStart(previousFormation, time);
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            var activeFormation = m_formationManager.GetActiveFormation();
            if (activeFormation != null)
            {
                if (activeFormation.GetFormationModule().IsHanging)
                {
                    SetFailedFormationReason(FailedFormationReason.HANGING);
                    return false;
                }
            }

            var formationPosition = (Vector2) GetFormationPosition();
            
            // check if something is in the way
            var positionOffsetAvgCharaAngle = GetAvgCharaGroundAngle();
            var characterSize = GetCharacterInSlot(0).groundCheckerRadius; //circle radius
            var shapeOffset = (Vector2) columnConfiguration.GetStaticFormationOffset();

            // On slopes the box is lifted further: the y offset is scaled by 1.25 and gains the
            // ground checker radius of slot 0 plus the x offset times the arctangent of the
            // absolute average ground angle.
            var horizontalCorrection =
                shapeOffset.x * Mathf.Atan(Mathf.Abs(positionOffsetAvgCharaAngle));
                
            shapeOffset.Set(shapeOffset.x, 
                shapeOffset.y * 1.25f + characterSize + horizontalCorrection);

            var direction = Vector2.down;
            var origin = formationPosition + shapeOffset;
            var size = (Vector2) (columnConfiguration.GetStaticFormationSize() * 0.9f);
            // Casts a box at 90 percent of the static size straight down over the radius distance
            // with the manager's formation-change mask, storing hits in m_hitResultArray for
            // HitBlockingObject to judge.
            var col = PhysicsUtility.TestBoxCollisionAllNonAlloc(
                origin,
                size, 0.0f, direction, m_hitResultArray,
                characterSize,m_formationManager.layersMaskFormationChange,
                m_formationManager.drawCollisionActivationTest,
                Color.blue);
            var isClear = !HitBlockingObject(col, m_hitResultArray);
            
            if (!isClear)
            {
                SetFailedFormationReason(FailedFormationReason.PHYSICAL);
            }

            return isClear;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            var formationModule = new ColumnModule();
            formationModule.SetFormation(this);

            m_formationModule = formationModule;
            // Cleared first so repeated calls rebuild rather than append; each CharaColumnModule
            // learns its slot index.
            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; ++i)
            {
                var m = new CharaColumnModule();
                m.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(m);
            }
        }
    }
}
