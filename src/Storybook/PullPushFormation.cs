/*
 * Runs the formation in which the brigade grips a special area to pull or push it on one side.
 * ActivationRequest stores the grip area and side and pushes that side into the formation module
 * and each character module. CanBePhysicallyActivated then checks for space and only afterwards
 * spends the special given through SetPullPushSpecial. Activation start marks the grip area
 * active, attaches the grip handler and stops stamina refill, completion activates the grip joint
 * on the stored side, and deactivation clears the area mark and restarts refill. The custom
 * shuffle moves the special's character to the configured pull-push slot.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class PullPushFormation : FormationWrapper, IFormation
    {
        [Header("Pull Push")]
        private static string PULLPUSH_FORMATION_NAME = "PullPushFormation";
        public static ObjectId PULLPUSH_FORMATION_ID = new ObjectId(PULLPUSH_FORMATION_NAME, ObjectId.Usage.Animator);

        private ISpecial m_pullPushSpecial;
        private CharacterSide m_pullPushSide;
        // this value is used to shuffle character placement
        private ObjectId m_pullPushCharaId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
        private bool m_activationRequest;
        /// <summary>
        /// Set by ForceReset and cleared only by the next ActivationRequest; while set, NeedReset
        /// is true and IsInTargetShape false.
        /// </summary>
        private bool m_forceReset;
        private SpecialArea m_gripArea;

        // per-Formation instantiation is inside the Wrapper
        public PullPushController pullPushController = new PullPushController();
        public PullPushConfiguration pullPushConfiguration = new PullPushConfiguration();
        public FormationAudioInput pullPushAudioInput = new FormationAudioInput();
        public FormationEffectInput pullPushEffectInput = new FormationEffectInput();

        public PullPushFormation()
        {
            SetFormationName(PullPushFormation.PULLPUSH_FORMATION_NAME);
            m_formationConfiguration = pullPushConfiguration;
            m_formationController = pullPushController;
            m_formationAudioInput = pullPushAudioInput;
            m_formationEffectInput = pullPushEffectInput;
        }

        public bool IsActivationRequest()
        {
            return m_activationRequest;
        }

        public void ActivationRequest(SpecialArea gripArea, CharacterSide pullPushSide)
        {
            // A pending request ignores new calls, so the first grip area and side are kept until
            // activation or a failed check clears it.
            if (!m_activationRequest)
            {
                // m_formationModule must already be the PullPushModule built by
                // AllocateCharaFormationModule, because it is cast below.
                m_activationRequest = true;
                m_forceReset = false;
                SetGripArea(gripArea);
                m_pullPushSide = pullPushSide;
                // when request is started, module must set the correct pulling side as logic command for animations
                (m_formationModule as PullPushModule).PullSide = m_pullPushSide;
                // all characters must be setted in the pulled side
                int numCharas = GetCharacterCount();
                for (int i = 0; i < numCharas; ++i)
                {
                    CharaFormationModule chaModule = GetCharaFormationModuleInSlot(i);
                    chaModule.PullSide = m_pullPushSide;
                }
            }
        }

        public void ForceReset()
        {
            m_forceReset = true;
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
            return m_forceReset;
        }

        public bool IsInTargetShape()
        {
            return !NeedReset();
        }

        public void ActivateFormationStart(IFormation previousFormation, float time = -1.0f)
        {
            m_activationRequest = false;

            // m_gripArea is read without a null check, so ActivationRequest must have set it.
            m_gripArea.SpecialAreaActivated = true;
            // begin joint engagement with a zero physics simulation
            pullPushConfiguration.SetGripHandler(m_gripArea.GetAreaRigidBody2D());

            // Refill stays stopped until DeactivateFormation restarts it.
            GetFormationManager().brigade.brigadeStatistics.StaminaRefillStop();

            base.ActivateFormationStart(previousFormation, time);
        }

        public void ActivateFormationComplete()
        {
            base.ActivateFormationComplete();
            // The grip joint is activated after the base completion, on the side stored by
            // ActivationRequest.
            pullPushConfiguration.ActivateGripJoint(m_pullPushSide);
        }

        public void SetPullPushSpecial(ISpecial pullPushSpecial)
        {
            // Must be called before activation: TryUse is called on this special in
            // CanBePhysicallyActivated, and its character id drives the shuffle.
            m_pullPushSpecial = pullPushSpecial;
            m_pullPushCharaId.SetId(m_pullPushSpecial.GetAssociatedCharaId());
        }

        public void DeactivateFormation()
        {
            m_gripArea.SpecialAreaActivated = false;
            GetFormationManager().brigade.brigadeStatistics.StaminaRefillStart();

            base.DeactivateFormation();
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            IFormation previousFormation = m_formationManager.GetActiveFormation();
            if (previousFormation != null && previousFormation.GetFormationModule().IsHanging)
            {
                SetFailedFormationReason(FailedFormationReason.HANGING);
                return false;
            }

            // Same box test as the line formation, using this configuration's offset and size: 0.9
            // times the size, offset height scaled by 1.35 and rotated by the average ground
            // angle.
            Vector2 testOrigin = GetFormationPosition();
            float angle = GetAvgCharaGroundAngle();
            Vector2 offset = pullPushConfiguration.GetStaticFormationOffset();
            offset.Set(offset.x, offset.y * 1.35f);
            offset = Quaternion.Euler(0.0f, 0.0f, angle) * offset;
            Vector2 angledir = Vector2.down;
            Vector2 position = testOrigin + offset;
            Vector2 size = pullPushConfiguration.GetStaticFormationSize() * 0.9f;
            int numHit = PhysicsUtility.TestBoxCollisionAllNonAlloc(position, size, angle, angledir, m_hitResultArray, 0.05f, m_formationManager.layersMaskFormationChange, m_formationManager.drawCollisionActivationTest, Color.blue);
            bool canBePhysicallyActivated = !HitBlockingObject(numHit, m_hitResultArray);
            if (!canBePhysicallyActivated)
            {
                SetFailedFormationReason(FailedFormationReason.PHYSICAL);
                m_activationRequest = false;
            }
            else
            {
                // The special is spent only when the space is clear, so a blocked attempt does not
                // use it; either failure drops the pending request.
                canBePhysicallyActivated = m_pullPushSpecial.TryUse();
                if (!canBePhysicallyActivated)
                {
                    SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
                    m_activationRequest = false;
                }
            }
            return canBePhysicallyActivated;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            PullPushModule formationModule = new PullPushModule();
            formationModule.SetFormation(this);
            m_formationModule = formationModule;

            // chara plugins
            m_charaFormationModuleList.Clear();
            // One CharaPullPushModule per slot carrying its index, after the PullPushModule that
            // ActivationRequest casts.
            for (int i = 0; i < moduleCount; ++i)
            {
                CharaPullPushModule charaModecule = new CharaPullPushModule();
                charaModecule.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(charaModecule);
            }
        }

        public bool CopyCharaOrderToNextFormation()
        {
            return true;
        }

        protected override void ShuffleCharacterInSlot(IFormation previousFormation)
        {
            // we always shuffle active because we use a special behaviour
            for (int i = 0; i < m_slotList.Count; i++)
            {
                int slotId = i;
                Character chara = previousFormation.GetCharacterInSlot(slotId);
                if (chara.characterId == m_pullPushCharaId)
                {
                    // The special's character moves from its previous slot to GetPullPushSlotIndex
                    // and the slots in between shift one step to close the gap; the others keep
                    // their place. Example with A B C D E: B at 1 moving to 3 gives A C D B E, and
                    // D at 3 moving to 1 gives A D B C E. If it is already there, or absent, the
                    // order is unchanged.
                    int endSlotId = pullPushConfiguration.GetPullPushSlotIndex();
                    // remap others
                    for (int id = 0; id < m_slotList.Count; id++)
                    {
                        // before
                        if (slotId < endSlotId)
                        {
                            if (id < slotId || id >= endSlotId)
                            {
                                m_slotList[id] = previousFormation.GetCharacterInSlot(id);
                            }
                            else
                            {
                                m_slotList[id] = previousFormation.GetCharacterInSlot(id + 1);
                            }
                        }
                        else
                        // after
                        {
                            if (id <= endSlotId || id > slotId)
                            {
                                m_slotList[id] = previousFormation.GetCharacterInSlot(id);
                            }
                            else
                            {
                                m_slotList[id] = previousFormation.GetCharacterInSlot(id - 1);
                            }
                        }
                    }
                    // Written last because the loop first fills endSlotId with a neighbour.
                    m_slotList[endSlotId] = chara;
                    break;
                }
            }
        }

        private void SetGripArea(SpecialArea gripArea)
        {
            m_gripArea = gripArea;
        }
    }
}
