/*
 * Runs the formation in which the brigade hangs from a swinging special area. A hang special is
 * fetched by id and spent on request, the target area is tracked, and the hang joint is attached
 * to that area's rigid body. ActivationRequest or ForceReset must succeed first, because they set
 * the swing area that ActivateFormationStart reads. Activation start stops stamina refill and
 * velocity, completion restores velocity, activates the joint and marks the area active, and
 * DeactivateFormation clears that mark and restarts refill. SetHangSwingArea remembers the
 * previous area and deactivates it when another replaces it, and the custom shuffle puts the
 * special's character in slot 0.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class HangFormation : FormationWrapper, IFormation
    {
        [Header("Hang")]
        private static string HANG_FORMATION_NAME = "HangFormation";
        public static ObjectId HANG_FORMATION_ID = new ObjectId(HANG_FORMATION_NAME, ObjectId.Usage.Animator);

        /// <summary>
        /// Fetched lazily from Brigade.SpecialManager by hangSpecialId on the first
        /// ActivationRequest or ForceReset, together with the character id the shuffle searches
        /// for.
        /// </summary>
        private ISpecial m_hangSpecial;
        public ObjectId hangSpecialId = new ObjectId("Hang Special Id", ObjectId.Usage.Animator);
        private SpecialArea m_hangSwingArea;
        /// <summary>
        /// Area that was current before the latest SetHangSwingArea call; it equals m_hangSwingArea
        /// when the same area was set twice.
        /// </summary>
        private SpecialArea m_lastSwingArea;
        /// <summary>
        /// Set only after the special's TryUse succeeds; cleared on activation start, on
        /// deactivation, on a physical activation failure and in the fail callback.
        /// </summary>
        private bool m_activationRequest;
        /// <summary>
        /// While set, NeedReset is true and ActivateFormationStart does not save the fallback
        /// formation, because ForceReset has pointed the fallback at this formation's own id.
        /// </summary>
        private bool m_forceReset;

        // per-Formation instantiation is inside the Wrapper
        public HangController hangController = new HangController();
        public HangConfiguration hangConfiguration = new HangConfiguration();
        public HangAudioInput hangAudioInput = new HangAudioInput();
        public FormationEffectInput hangEffectInput = new FormationEffectInput();

        // this value is used to shuffle character placement
        private ObjectId m_hangCharaId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
        /// <summary>
        /// Fallback formation saved before a hang starts and written back on every activation, so
        /// the fallback that ForceReset points at this formation does not stay that way.
        /// </summary>
        private ObjectId m_originalFallbackFormation = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        public HangFormation()
        {
            // The shared base fields point at this formation's own configuration, controller and
            // inputs, so base code works on the hang-specific objects.
            SetFormationName(HangFormation.HANG_FORMATION_NAME);
            m_formationConfiguration = hangConfiguration;
            m_formationController = hangController;
            m_formationAudioInput = hangAudioInput;
            m_formationEffectInput = hangEffectInput;
        }

        public bool IsActivationRequest()
        {
            return m_activationRequest;
        }

        public void ActivationRequest(SpecialArea targetArea)
        {
            // A pending request ignores new calls, so the special is not spent twice before
            // activation consumes the request.
            if (!m_activationRequest)
            {
                if (m_hangSpecial == null)
                {
                    m_hangSpecial = Brigade.SpecialManager.GetSpecialById(hangSpecialId);
                    m_hangCharaId.SetId(m_hangSpecial.GetAssociatedCharaId());
                }
                // try use special, get target hang swing and start formation
                if (m_hangSpecial.TryUse())
                {
                    // If TryUse fails nothing is stored: no request flag and no new swing area.
                    m_activationRequest = true;
                    SetHangSwingArea(targetArea);
                }
            }
        }

        /// <summary>
        /// Like ActivationRequest, but on success the fallback formation id is set to m_formationId
        /// until the next ActivateFormationStart writes back the saved original, and NeedReset
        /// becomes true.
        /// </summary>
        public void ForceReset(SpecialArea targetArea)
        {
            if (!m_forceReset)
            {
                if (m_hangSpecial == null)
                {
                    m_hangSpecial = Brigade.SpecialManager.GetSpecialById(hangSpecialId);
                    m_hangCharaId.SetId(m_hangSpecial.GetAssociatedCharaId());
                }
                if (m_hangSpecial.TryUse())
                {
                    m_forceReset = true;
                    fallbackFormation.SetId(m_formationId);
                    SetHangSwingArea(targetArea);
                }
            }
        }

        public SpecialArea GetTargetHangSwingArea()
        {
            return m_hangSwingArea;
        }

        public SpecialArea GetLastHangSwingArea()
        {
            return m_lastSwingArea;
        }

        /// <summary>
        /// Setting null deactivates the current area through SetHangSwingArea and makes NeedReset
        /// true.
        /// </summary>
        public void DisengageArea()
        {
            SetHangSwingArea(null);
        }

        public bool IsFormationOnGround()
        {
            // this formation require check on trigger instead of ground checker distance
            Collider2D formationCollider = GetFormationTriggerTouchingCollider(m_slotList[0].terrainLayer, 1.0f);
            // Only the first slot's terrain layer is tested, and a touching collider counts as
            // ground only when it is solid, not a trigger.
            return formationCollider != null && !formationCollider.isTrigger;
        }

        public bool NeedReset()
        {
            // A reset is needed when forced, when no swing area is set (for example after
            // DisengageArea), or when the hang joint is off and the formation stands on solid
            // ground.
            return m_forceReset || m_hangSwingArea == null || (!hangConfiguration.IsJointEnabled() && IsFormationOnGround());
        }

        public bool IsInTargetShape()
        {
            return !NeedReset();
        }

        public void ActivateFormationStart(IFormation previousFormation, float time = -1.0f)
        {
            // The pending request is consumed here; m_hangSwingArea is dereferenced below without
            // a null check, so a successful ActivationRequest or ForceReset must come first.
            m_activationRequest = false;

            // set original fallback formation which we can return to
            if (!m_forceReset)
            {
                // Skipped on a force reset, where the fallback holds this formation's own id and
                // would overwrite the saved original.
                m_originalFallbackFormation.SetId(fallbackFormation);
            }
            // begin joint engagement with a zero physics simulation
            hangConfiguration.SetHangSwingHandler(m_hangSwingArea.GetAreaRigidBody2D());
            // stop force reset
            m_forceReset = false;

            // on contrary from Pull Push, the fallback formation must always return Single formation and override reset request
            // the reason is that hang formation must be on area, and then is free to switch
            fallbackFormation.SetId(m_originalFallbackFormation);

            base.ActivateFormationStart(previousFormation, time);

            // Refill stays stopped for the whole hang until DeactivateFormation restarts it;
            // velocity stays stopped until ActivateFormationComplete restores it.
            GetFormationManager().brigade.brigadeStatistics.StaminaRefillStop();
            hangConfiguration.StopVelocity();
        }

        public void ActivateFormationComplete()
        {
            base.ActivateFormationComplete();
            hangConfiguration.RestoreVelocity();
            // The joint is switched on only after velocity is restored, and the area is marked
            // active last.
            hangConfiguration.ActivateHangJoint();

            if (m_hangSwingArea != null)
            {
                m_hangSwingArea.SpecialAreaActivated = true;
            }
        }

        public void DeactivateFormation()
        {
            if (m_hangSwingArea != null)
            {
                m_hangSwingArea.SpecialAreaActivated = false;
            }
            // Clearing the flag here makes IsActivationRequest report no request once the
            // formation is left.
            m_activationRequest = false;

            GetFormationManager().brigade.brigadeStatistics.StaminaRefillStart();

            base.DeactivateFormation();
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            // is the hang trigger generating a contact?
            // this contact must be with a Brigade physical
            // this contact must not be blocking
            if ((hangConfiguration.FormationTrigger as BoxCollider2D).IsTouchingLayers(m_formationManager.layersMaskFormationChange))
            {
                // Reached only while the formation trigger touches the formation-change layers;
                // activation then fails as PHYSICAL if any character's own physics collider also
                // touches them. Without trigger contact the method returns true.
                for (int i = 0; i < GetCharacterCount(); i++)
                {
                    Character chara = GetCharacterInSlot(i);
                    if (chara.CharacterPhysicsCollider.IsTouchingLayers(m_formationManager.layersMaskFormationChange))
                    {
                        m_activationRequest = false;
                        SetFailedFormationReason(FailedFormationReason.PHYSICAL);
                        return false;
                    }
                }
            }
            return true;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            // One HangModule serves the whole formation and one CharaHangModule per slot, each
            // given its slot index; the list is cleared first so a repeated allocation does not
            // append duplicates.
            HangModule formationModule = new HangModule();
            formationModule.SetFormation(this);
            m_formationModule = formationModule;

            // chara plugins
            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; ++i)
            {
                CharaHangModule charaModecule = new CharaHangModule();
                charaModecule.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(charaModecule);
            }
        }

        protected override void ShuffleCharacterInSlot(IFormation previousFormation)
        {
            // hang formation has a custom shuffle that is using the data inside the special
            bool shuffleLikeOthers = previousFormation != this;
            // Coming from another formation, the previous slots are scanned from last to first for
            // the special's character, and the new order is the previous order reversed with that
            // character pulled to the front. Example with 5 slots A B C D E and C as hang
            // character: i is 2, slots 1 and 2 get E and D, slots 3 and 4 get B and A, slot 0 gets
            // C, giving C E D B A. If the character is absent the slots stay unchanged.
            if (shuffleLikeOthers)
            {
                for (int i = 0; i < m_slotList.Count; i++)
                {
                    int slotId = (m_slotList.Count - 1) - i;
                    Character chara = previousFormation.GetCharacterInSlot(slotId);
                    if (chara.characterId == m_hangCharaId) // hang character became first
                    {
                        // remap previous slots
                        for (int id = i; id > 0; id--)
                        {
                            int prevSlotId = m_slotList.Count - 1 - (id - 1);
                            m_slotList[id] = previousFormation.GetCharacterInSlot(prevSlotId);
                        }
                        // remap constant slots
                        for (int id = i + 1; id < m_slotList.Count; id++)
                        {
                            int prevSlotId = m_slotList.Count - 1 - id;
                            m_slotList[id] = previousFormation.GetCharacterInSlot(prevSlotId);
                        }
                        m_slotList[0] = chara;
                        break;
                    }
                }
            }
            else
            {   // shuffle is called by reset call; on hang formation we need a different ordering
                // When the shuffle is called on this formation itself, slots 1 onward are reversed
                // around a fixed slot 0, unless hangConfiguration.IsHangCharaNearest() returns
                // true.
                if (!hangConfiguration.IsHangCharaNearest())
                {
                    // Slot 0 stays put and pairs i and Count - i are swapped; with 5 slots that
                    // swaps 1 with 4 and 2 with 3.
                    int halfCount = (m_slotList.Count + 1) / 2;
                    // With an even count the middle slot is left alone: for 4 slots halfCount is 2
                    // and only slots 1 and 3 swap.
                    for (int i = 1; i < halfCount; i++)
                    {
                        Character tmp = m_slotList[i];
                        int t = m_slotList.Count - i;
                        m_slotList[i] = m_slotList[t];
                        m_slotList[t] = tmp;
                    }
                }
            }
        }

        protected override void OnFormationFailCallback()
        {
            // A failed activation drops the pending request, so a new ActivationRequest can run.
            m_activationRequest = false;
        }

        private void SetHangSwingArea(SpecialArea newArea)
        {
            // The old area is remembered before being replaced and is deactivated only when a
            // different area or null takes its place, so setting the same area again keeps it
            // active.
            m_lastSwingArea = m_hangSwingArea;
            if (m_lastSwingArea != null && m_lastSwingArea != newArea)
            {
                m_lastSwingArea.SpecialAreaActivated = false;
            }
            m_hangSwingArea = newArea;
        }
    }
}
