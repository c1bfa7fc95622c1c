/*
 * Runs the line formation, in which the characters stand in a row and activation follows the input
 * manager's LineActivation flag. On each integrity check the line counts as broken when two
 * characters that are not neighbours come too close, and NeedReset turns true once it has stayed
 * broken longer than resetAfterTime. UpdateFormation first runs CheckFormationSuspend, which takes
 * the first grounded slot as reference and flags airborne characters whose link toward it is steep
 * and below it as hanging. The remaining characters are marked as pulling, with a pull side passed
 * down the row. A tilted trigger taller than verticalShapeThreshold, or a hanging module, skips
 * the break test.
 */
using System;
using UnityEngine;

namespace Storybook
{
    public class FormationPhysicsState
    {
        public Vector3 brigadeSpeed = Vector3.zero;
        public Vector3[] characterSpeed;
    }

    [Serializable]
    public class LineFormation : FormationWrapper, IFormation
    {
        [Header("Line")]
        private static string LINE_FORMATION_NAME = "LineFormation";
        public static ObjectId LINE_FORMATION_ID = new ObjectId(LINE_FORMATION_NAME, ObjectId.Usage.Animator);
        [Tooltip("The line is valid if the characters distance, not immediately adiacents, is greater than this value")]
        public float formationShapeThreshold = 0.4f;
        [Tooltip("The line is force to be valid if the formation trigger height is greater than this value, this avoid automatic formation change when tilted")]
        public float verticalShapeThreshold = 1.4f;
        /// <summary>
        /// Read once, in the constructor, to build m_hangAngleCos.
        /// </summary>
        public float hangAngle = 20.0f;
        /// <summary>
        /// Seconds the line must stay broken without interruption before NeedReset turns true.
        /// </summary>
        public float resetAfterTime = 0.4f;

        public LineController lineController = new LineController();
        public LineConfiguration lineConfiguration = new LineConfiguration();
        public LineAudioInput lineAudioInput = new LineAudioInput();
        public LineEffectInput lineEffectInput = new LineEffectInput();

        private bool m_formationBroken;
        /// <summary>
        /// Grows by Time.deltaTime on each broken check and drops to zero on the first unbroken
        /// one.
        /// </summary>
        private float m_brokenTime;
        /// <summary>
        /// With the default 20 degrees this is about 0.94; a link whose normalized x component is
        /// below it is tilted more than 20 degrees away from pointing right.
        /// </summary>
        private float m_hangAngleCos;

        public LineFormation()
        {
            SetFormationName(LineFormation.LINE_FORMATION_NAME);
            m_formationConfiguration = lineConfiguration;
            m_formationController = lineController;
            m_formationAudioInput = lineAudioInput;
            m_formationEffectInput = lineEffectInput;

            m_hangAngleCos = Mathf.Cos(Mathf.Deg2Rad * hangAngle);
        }

        public bool IsActivationRequest()
        {
            // No stored request: activation follows the input flag directly.
            return Brigade.BrigadeInputManager.LineActivation;
        }

        public bool IsFormationOnGround()
        {
            // is at least one light on the ground?
            for (int i = 0; i < m_slotList.Count; ++i)
            {
                if (m_slotList[i].IsOnGround)
                {
                    return true;
                }
            }
            return false;
        }

        public bool NeedReset()
        {
            return m_brokenTime > resetAfterTime;
        }

        public bool IsInTargetShape()
        {
            BoxCollider2D trigger = m_formationConfiguration.FormationTrigger as BoxCollider2D;
            // A trigger taller than the threshold means the line is tilted; such a shape is
            // reported as in shape instead of being checked for breaks.
            bool forceFormationValid = trigger.size.y > verticalShapeThreshold;
            bool isHanging = m_formationModule.IsHanging;

            // A shape that would be valid is still reported out of shape while the formation
            // module reports hanging.
            return (!m_formationBroken || forceFormationValid) && !isHanging;
        }

        protected override void RunTimeIntegrityCheck()
        {
            // Cleared on every check, so the flag reflects only the current positions.
            m_formationBroken = false;

            BoxCollider2D trigger = m_formationConfiguration.FormationTrigger as BoxCollider2D;
            bool forceFormationValid = trigger.size.y > verticalShapeThreshold;
            bool isHanging = m_formationModule.IsHanging;

            // Tilted or hanging lines skip the distance test, count as unbroken and therefore zero
            // m_brokenTime.
            if (!forceFormationValid && !isHanging)
            {
                // Only pairs at least two slots apart are tested, and the search stops at the
                // first close pair; with 4 slots the pairs are 0-2, 0-3 and 1-3.
                for (int i = 0; i < m_slotList.Count && !m_formationBroken; ++i)
                {
                    Vector3 charaA = m_slotList[i].transform.position;
                    // check only non immediately touching charas
                    int numStep = m_slotList.Count - i;
                    for (int step = 2; step < numStep && !m_formationBroken; ++step)
                    {
                        Vector3 charaB = m_slotList[i + step].transform.position;
                        float distance = (charaA - charaB).sqrMagnitude;
                        if (distance < formationShapeThreshold)
                        {
                            m_formationBroken = true;
                        }
                    }
                }
            }

            if (m_formationBroken)
            {
                m_brokenTime += Time.deltaTime;
            }
            else
            {
                m_brokenTime = 0.0f;
            }
        }

        public void UpdateFormation()
        {
            // Hanging and pulling flags are refreshed before the base update.
            CheckFormationSuspend();

            base.UpdateFormation();
        }

        public void ActivateFormationStart(IFormation previousFormation, float time = -1.0f)
        {
            // Broken time left over from an earlier activation would otherwise make NeedReset true
            // right away.
            m_brokenTime = 0.0f;

            base.ActivateFormationStart(previousFormation, time);
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            IFormation previousFormation = m_formationManager.GetActiveFormation();
            // Activation is refused as HANGING while the active formation's module reports
            // hanging.
            if (previousFormation != null && previousFormation.GetFormationModule().IsHanging)
            {
                SetFailedFormationReason(FailedFormationReason.HANGING);
                return false;
            }

            // A box of 0.9 times the static formation size is placed at the formation position
            // plus the static offset, its height offset scaled by 1.35 and rotated by the average
            // ground angle, and tested against the formation-change layers; a blocking hit fails
            // activation as PHYSICAL.
            Vector2 testOrigin = GetFormationPosition();
            float angle = GetAvgCharaGroundAngle();
            Vector2 offset = lineConfiguration.GetStaticFormationOffset();
            offset.Set(offset.x, offset.y * 1.35f);
            offset = Quaternion.Euler(0.0f, 0.0f, angle) * offset;
            Vector2 angledir = Vector2.down;
            Vector2 position = testOrigin + offset;
            Vector2 size = lineConfiguration.GetStaticFormationSize() * 0.9f;
            int numHit = PhysicsUtility.TestBoxCollisionAllNonAlloc(position, size, angle, angledir, m_hitResultArray, 0.05f, m_formationManager.layersMaskFormationChange, m_formationManager.drawCollisionActivationTest, Color.blue);
            bool canBePhysicallyActivated = !HitBlockingObject(numHit, m_hitResultArray);
            if (!canBePhysicallyActivated)
            {
                SetFailedFormationReason(FailedFormationReason.PHYSICAL);
            }
            return canBePhysicallyActivated;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            // One LineModule for the formation plus one CharaLineModule per slot carrying its
            // index; the list is cleared first.
            LineModule formationModule = new LineModule();
            formationModule.SetFormation(this);
            m_formationModule = formationModule;

            // chara plugins
            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; ++i)
            {
                CharaLineModule charaModecule = new CharaLineModule();
                charaModecule.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(charaModecule);
            }
        }

        /// <summary>
        /// Recomputes each character's hanging, pulling and pull side from positions; the hanging
        /// flags are cleared first, so they hold only this update's result.
        /// </summary>
        private void CheckFormationSuspend()
        {
            int count = GetCharacterCount();

            // get line reference character
            int refIndex = -1;
            // The reference is the lowest-index grounded character; if none is grounded refIndex
            // stays -1 and nobody is marked hanging.
            for (int i = 0; i < count; ++i)
            {
                Character chara = GetCharacterInSlot(i);
                if (chara.IsOnGround)
                {
                    refIndex = i;
                    break;
                }
            }

            // cycle through the characters
            bool isSomeoneHanging = false;
            for (int i = 0; i < count; ++i)
            {
                Character chara = GetCharacterInSlot(i);
                CharaFormationModule chfModule = GetCharaFormationModuleInSlot(i);
                chfModule.IsCharaHanging = false;
                // Nothing is marked hanging during a transition, and only airborne characters are
                // tested.
                if (!IsInTransition() && refIndex >= 0 && !chara.IsOnGround)
                {
                    // which part of the light is hanging?
                    // the swap between character with opposite tilt direction in a line is symmetric: A-B and B-A
                    if (i < refIndex && i < count - 1)
                    {
                        // Before the reference the link goes to slot i+1; the character hangs when
                        // that link is tilted more than hangAngle from pointing right and the
                        // neighbour is above it. Example: a neighbour straight above gives x 0 and
                        // y 1, so the character hangs.
                        Character refToParent = GetCharacterInSlot(i + 1);
                        Vector3 interval = refToParent.transform.position - chara.transform.position;
                        Vector3 dirHor = interval.normalized;
                        float cosH = dirHor.x;
                        Vector3 dirVert = interval.normalized;
                        float cosV = dirVert.y;
                        if (cosH < m_hangAngleCos && cosV > 0.0f)
                        {
                            chfModule.IsCharaHanging = true;
                            isSomeoneHanging = true;
                            continue;
                        }
                    }
                    if (i > refIndex && i > 0)
                    {
                        // After the reference the link comes from slot i-1, and the character
                        // hangs only when it is below that neighbour.
                        Character refToParent = GetCharacterInSlot(i - 1);
                        Vector3 interval = chara.transform.position - refToParent.transform.position;
                        Vector3 dirHor = interval.normalized;
                        float cosH = dirHor.x;
                        Vector3 dirVert = interval.normalized;
                        float cosV = dirVert.y;
                        if (cosH < m_hangAngleCos && cosV < 0.0f)
                        {
                            chfModule.IsCharaHanging = true;
                            isSomeoneHanging = true;
                        }
                    }
                }
            }

            bool isHanging = false;
            bool isPulling = false;
            CharacterSide pullingSide = CharacterSide.LEFT;
            // Pull sides pass down the row: a character right after a hanging one gets RIGHT, a
            // character after a puller copies that puller's side, and anyone else keeps the
            // PullSide it had. Example with 4 slots where only slot 0 hangs: slots 1 to 3 pull,
            // slot 1 gets RIGHT and slots 2 and 3 copy it.
            for (int i = 0; i < count; ++i)
            {
                CharaFormationModule chfModule = GetCharaFormationModuleInSlot(i);
                // As soon as any character hangs, every non-hanging character pulls.
                chfModule.IsCharaPulling = isSomeoneHanging && !chfModule.IsCharaHanging;

                if (isHanging)
                {
                    chfModule.PullSide = isHanging ? CharacterSide.RIGHT : CharacterSide.LEFT;
                }
                else if (isPulling)
                {
                    chfModule.PullSide = pullingSide;
                }

                isPulling = chfModule.IsCharaPulling;
                pullingSide = chfModule.PullSide;
                isHanging = chfModule.IsCharaHanging;
            }
        }
    }
}
