/*
 * Glide formation built on FormationWrapper: its constructor names it and plugs the glide
 * configuration, controller, audio input and effect input into the base fields. Activation goes
 * through the glide special: ActivationRequest looks it up on first use and sets the request flag
 * from TryUse. The flag is cleared on activation or by a failed physical check. The physical check
 * needs exactly eight characters and a clear box around the trigger, the glide special's character
 * is moved to slot 0 before the rest are shuffled, and stamina refill stops while gliding and
 * restarts on deactivation.
 */
using UnityEngine;
using System.Linq;
using Rewired;

namespace Storybook
{
    [System.Serializable]
    public class GlideFormation : FormationWrapper, IFormation
    {

        [Header("Glide")]
        private static string GLIDE_FORMATION_NAME = "GlideFormation";
        /// <summary>
        /// Static id under the same name that every instance receives through SetFormationName.
        /// </summary>
        public static ObjectId GLIDE_FORMATION_ID = new ObjectId(GLIDE_FORMATION_NAME, ObjectId.Usage.Animator);

        public ObjectId glideSpecialId = new ObjectId("Glide Special Id", ObjectId.Usage.Animator);
        /// <summary>
        /// Character id tied to the glide special, filled on the first ActivationRequest and used
        /// to pick the lead slot.
        /// </summary>
        ObjectId m_glideCharaId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        public GlideController glideController = new GlideController();
        public GlideConfiguration glideConfiguration = new GlideConfiguration();
        public FormationAudioInput glideAudioInput = new FormationAudioInput();
        public FormationEffectInput glideEffectInput = new FormationEffectInput();

        ISpecial m_glideSpecial = null;

        bool m_activationRequest = false;

        /// <summary>
        /// The base class dereferences these fields during setup, activation and updates, so they
        /// are assigned at construction.
        /// </summary>
        public GlideFormation()
        {
            SetFormationName(GLIDE_FORMATION_NAME);

            m_formationConfiguration = glideConfiguration;
            m_formationController = glideController;

            m_formationAudioInput = glideAudioInput;
            m_formationEffectInput = glideEffectInput;
        }


        public bool IsActivationRequest()
        {
            return m_activationRequest;
        }


        public void ActivationRequest()
        {
            // A pending request is not retried, so TryUse runs at most once until the flag is
            // cleared.
            if (!m_activationRequest)
            {
                if (m_glideSpecial == null)
                {
                    m_glideSpecial = Brigade.SpecialManager.GetSpecialById(glideSpecialId);
                    m_glideCharaId.SetId(m_glideSpecial.GetAssociatedCharaId());
                }

                m_activationRequest = m_glideSpecial.TryUse();
            }
        }


        public bool IsFormationOnGround()
        {
            for (int i = 0; i < m_slotList.Count; i++)
            {
                Character chara = m_slotList[i];
                if (chara.IsOnGround)
                {
                    return true;
                }
            }

            return false;
        }


        public bool NeedReset()
        {
            // Gliding needs the jump input held above 0.5 and no character grounded; a Jump value
            // of 0.4, or any grounded character, means a reset.
            return (Brigade.BrigadeInputManager.Jump <= 0.5f) || IsFormationOnGround();
        }


        public bool IsInTargetShape()
        {
            return !NeedReset();
        }


        public void ActivateFormationStart(IFormation previousFormation, float time = -1)
        {
            m_activationRequest = false;

            // The previous formation must not be null here; its id becomes the fallback, so a
            // failed glide returns to it.
            fallbackFormation.SetId(previousFormation.GetFormationID());

            base.ActivateFormationStart(previousFormation, time);

            // Stamina refill is stopped for the glide and restarted in DeactivateFormation.
            GetFormationManager().brigade.brigadeStatistics.StaminaRefillStop();
        }


        public void DeactivateFormation()
        {
            GetFormationManager().brigade.brigadeStatistics.StaminaRefillStart();

            base.DeactivateFormation();
        }

        #region Protected Functions

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            // Only an eight-character brigade can glide. The test box sits at the trigger position
            // plus the static offset with its y raised by 20%, so offset (0,2) becomes (0,2.4),
            // and the box is axis aligned; a hit on a trigger collider still counts as clear.
            if (m_slotList.Count == 8)
            {
                BoxCollider2D triggerBoxCollider = glideConfiguration.FormationTrigger as BoxCollider2D;
                GameObject triggerGameObject = triggerBoxCollider.gameObject;
                Vector3 offset = glideConfiguration.GetStaticFormationOffset();
                offset.Set(offset.x, offset.y * 1.2f, offset.z);
                Vector3 position = triggerGameObject.transform.position + offset;
                Collider2D hitCollider = PhysicsUtility.TestOverlapBox(position,
                                                                  glideConfiguration.GetStaticFormationSize(),
                                                                  0f,
                                                                  m_formationManager.layersMaskFormationChange,
                                                                  m_formationManager.drawCollisionActivationTest);
                bool triggerShapeIsValid = hitCollider == null || hitCollider.isTrigger;

                if (!triggerShapeIsValid)
                {
                    SetFailedFormationReason(FailedFormationReason.PHYSICAL);
                    m_activationRequest = false;
                }

                return triggerShapeIsValid;
            }
            SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
            m_activationRequest = false;
            return false;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            // Each call creates a fresh glide module and one character module per slot, each told
            // its slot index.
            GlideModule glideModule = new GlideModule();
            glideModule.SetFormation(this);
            m_formationModule = glideModule;

            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; i++)
            {
                CharaGlideModule charaModule = new CharaGlideModule();
                charaModule.PositionInsideFormation = i;

                m_charaFormationModuleList.Add(charaModule);
            }
        }

        protected override void ShuffleCharacterInSlot(IFormation previousFormation)
        {
            // Swap the character Glide with the character in the first slot of the formation,
            // In this way the glide character will be the first and must move to cancel the initial velocity
            // given by the glide special during the Fall transition before to start to glide
            for (int i = 0; i < m_slotList.Count; i++)
            {
                Character chara = m_slotList[i];
                if (chara.characterId == m_glideCharaId)
                {
                    m_slotList[i] = m_slotList[0];
                    m_slotList[0] = chara;
                    break;
                }
            }

            // Randomize the characters in the slot without the first character
            // It must be the glide character if shuffle is working
            for (int i = 1; i < m_slotList.Count; i++)
            {
                // Random.Range(1, count) keeps slot 0 out of the swaps; if the glide character was
                // not found, slot 0 keeps its occupant, and the previous formation's order is not
                // copied here.
                int index = Random.Range(1, m_slotList.Count);
                Character t = m_slotList[i];
                m_slotList[i] = m_slotList[index];
                m_slotList[index] = t;
            }
        }

        #endregion
    }

}
