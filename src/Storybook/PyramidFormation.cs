/*
 * Runs the pyramid formation started from a special area. ActivationRequest stores the area and
 * look-at side and hands them, the top-character flag and the area's skill object to the
 * PyramidModule, which shares them with the characters. Activation needs 7 or 8 slots, no hanging
 * active formation, a clear box under the formation and a successful TryUse of the special given
 * through SetSpecial. While active, the area is marked activated and stamina refill is stopped;
 * ForceReset requests a reset, and the shuffle moves the special's character into the last slot.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class PyramidFormation : FormationWrapper, IFormation
    {
        [Header("Pyramid")]
        private static string PYRAMID_FORMATION_NAME = "PyramidFormation";
        public static ObjectId PYRAMID_FORMATION_ID = new ObjectId(PYRAMID_FORMATION_NAME, ObjectId.Usage.Animator);

        public float resetAfterTime = 0.4f;

        public PyramidController pyramidController = new PyramidController();
        public PyramidConfiguration pyramidConfiguration = new PyramidConfiguration();
        public PyramidAudioInput pyramidAudioInput = new PyramidAudioInput();
        public FormationEffectInput pyramidEffectInput = new FormationEffectInput();

        // class data
        private CharacterSide m_lookAtSide;
        private SpecialArea m_specialArea;
        private ISpecial m_special;
        // this value is used to shuffle character placement
        private ObjectId m_specialCharaId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
        /// <summary>
        /// Cleared on activation start or when the space or availability check fails.
        /// </summary>
        private bool m_activationRequest;

        // instance data
        private bool m_formationBroken;
        /// <summary>
        /// Set by ForceReset and cleared only by the next ActivationRequest.
        /// </summary>
        private bool m_forceReset;

        public PyramidFormation()
        {
            SetFormationName(PyramidFormation.PYRAMID_FORMATION_NAME);
            m_formationConfiguration = pyramidConfiguration;
            m_formationController = pyramidController;
            m_formationAudioInput = pyramidAudioInput;
            m_formationEffectInput = pyramidEffectInput;
        }

        public bool IsActivationRequest()
        {
            return m_activationRequest;
        }

        public void ActivationRequest(SpecialArea specialArea, CharacterSide lookAtSide, bool topCharaBack)
        {
            // Repeat calls are ignored until the pending request is consumed or fails.
            if (!m_activationRequest)
            {
                m_activationRequest = true;
                m_forceReset = false;
                m_specialArea = specialArea;
                m_lookAtSide = lookAtSide;

                // logic module is used to share data with charas; instant communication on activation
                PyramidModule pyramidModule = m_formationModule as PyramidModule;
                pyramidModule.LookAtSide = m_lookAtSide;
                pyramidModule.TopCharaBack = topCharaBack;
                // give skill reference to apply the correct aura skin
                SkillGameObjReference skillGameObjReference = specialArea.GetComponent<SkillGameObjReference>();
                // specialArea must carry a SkillGameObjReference component; it is read here
                // without a null check.
                pyramidModule.SetSkillGameObj(skillGameObjReference.skillGameObj);
            }
        }

        public void ForceReset()
        {
            m_forceReset = true;
        }

        public bool IsFormationOnGround()
        {
            // due to its nature, the activated formation must always be on ground (require max distance to be false)
            return true;
        }

        public bool NeedReset()
        {
            return m_forceReset;
        }

        public bool IsInTargetShape()
        {
            return !m_formationBroken;
        }

        public void ActivateFormationStart(IFormation previousFormation, float time = -1.0f)
        {
            m_activationRequest = false;

            // m_specialArea must have been set by ActivationRequest; it is marked active before
            // the base activation.
            m_specialArea.SpecialAreaActivated = true;

            GetFormationManager().brigade.brigadeStatistics.StaminaRefillStop();

            base.ActivateFormationStart(previousFormation, time);
        }

        public void DeactivateFormation()
        {
            // The area is released and refill restarts when the pyramid is left.
            m_specialArea.SpecialAreaActivated = false;

            GetFormationManager().brigade.brigadeStatistics.StaminaRefillStart();

            base.DeactivateFormation();
        }

        public void SetSpecial(ISpecial linkedSpecial)
        {
            m_special = linkedSpecial;
            // The associated character id is copied so the shuffle can find that character.
            m_specialCharaId.SetId(m_special.GetAssociatedCharaId());
        }

        public ISpecial GetSpecial()
        {
            return m_special;
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            // the formation require all 7 or 8 (from character 4 to 7) characters to be maximally on ground
            if (m_slotList.Count == 7 || m_slotList.Count == 8)
            {
                IFormation previousFormation = m_formationManager.GetActiveFormation();
                if (previousFormation != null && previousFormation.GetFormationModule().IsHanging)
                {
                    SetFailedFormationReason(FailedFormationReason.HANGING);
                    return false;
                }

                // The ground checker radius of slot 0 is added to the offset height and passed to
                // the box test where the other formations pass 0.05; the box is 0.9 of the static
                // size and the offset height is scaled by 1.35.
                Vector2 testOrigin = GetFormationPosition();
                float angle = GetAvgCharaGroundAngle();
                float safeRadius = GetCharacterInSlot(0).groundCheckerRadius;
                Vector2 offset = pyramidConfiguration.GetStaticFormationOffset();
                offset.Set(offset.x, offset.y * 1.35f + safeRadius);
                offset = Quaternion.Euler(0.0f, 0.0f, angle) * offset;
                Vector2 angledir = Vector2.down;
                Vector2 position = testOrigin + offset;
                Vector2 size = pyramidConfiguration.GetStaticFormationSize() * 0.9f;
                int numHit = PhysicsUtility.TestBoxCollisionAllNonAlloc(position, size, angle, angledir, m_hitResultArray, safeRadius, m_formationManager.layersMaskFormationChange, m_formationManager.drawCollisionActivationTest, Color.blue);
                bool canBePhysicallyActivated = !HitBlockingObject(numHit, m_hitResultArray);
                if (!canBePhysicallyActivated)
                {
                    SetFailedFormationReason(FailedFormationReason.PHYSICAL);
                    m_activationRequest = false;
                }
                else
                {
                    // The special is spent only after the space test passes; any failure drops the
                    // pending request.
                    canBePhysicallyActivated = m_special.TryUse();
                    if (!canBePhysicallyActivated)
                    {
                        SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
                        m_activationRequest = false;
                    }
                }
                return canBePhysicallyActivated;
            }
            // Any slot count other than 7 or 8 fails as NOT_AVAILABLE.
            SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
            return false;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            PyramidModule formationModule = new PyramidModule();
            formationModule.SetFormation(this);
            m_formationModule = formationModule;

            // chara plugins
            m_charaFormationModuleList.Clear();
            // One CharaPyramidModule per slot carrying its index, after the PyramidModule that
            // ActivationRequest casts.
            for (int i = 0; i < moduleCount; ++i)
            {
                CharaPyramidModule charaModecule = new CharaPyramidModule();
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
                if (chara.characterId == m_specialCharaId)
                {
                    // The special's character goes to the last slot and every slot after its old
                    // position moves up one. Example with 7 slots A B C D E F G and C special:
                    // slots 2 to 5 take D to G and slot 6 gets C, giving A B D E F G C. If it is
                    // already last, or absent, the order is unchanged.
                    int endSlotId = (m_slotList.Count - 1);
                    // remap others
                    for (int id = 0; id < endSlotId; id++)
                    {
                        if (id < slotId)
                        {
                            m_slotList[id] = previousFormation.GetCharacterInSlot(id);
                        }
                        else
                        {
                            m_slotList[id] = previousFormation.GetCharacterInSlot(id + 1);
                        }
                    }
                    m_slotList[endSlotId] = chara;
                    break;
                }
            }
        }
    }
}
