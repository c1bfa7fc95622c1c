/*
 * Runs the formation used while the formation module reports petrification: it asks to activate
 * while IsPetrified is true and asks for a reset once it turns false. Starting it blocks motion
 * and disables brigade interaction. UpdateFormation unblocks motion as soon as petrification ends,
 * while DeactivateFormation re-enables interaction, so the two are released at different times.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class PetrifiedFormation : FormationWrapper, IFormation
    {
        [Header("Petrified")]
        private static string PETRIFIED_FORMATION_NAME = "PetrifiedFormation";
        public static ObjectId PETRIFIED_FORMATION_ID = new ObjectId(PETRIFIED_FORMATION_NAME, ObjectId.Usage.Animator);

        public PetrifiedController petrifiedController = new PetrifiedController();
        public StandardConfiguration standardConfiguration = new StandardConfiguration();
        public PetrifiedAudioInput petrifiedAudioInput = new PetrifiedAudioInput();
        public FormationEffectInput petrifiedEffectInput = new FormationEffectInput();

        public PetrifiedFormation()
        {
            SetFormationName(PetrifiedFormation.PETRIFIED_FORMATION_NAME);
            // Uses the shared StandardConfiguration class rather than a petrified-specific one.
            m_formationConfiguration = standardConfiguration;
            m_formationController = petrifiedController;
            m_formationAudioInput = petrifiedAudioInput;
            m_formationEffectInput = petrifiedEffectInput;
        }

        public bool IsActivationRequest()
        {
            return m_formationModule.IsPetrified();
        }

        public bool IsFormationOnGround()
        {
            // is at least one light on the ground?
            for (int i = 0; i < standardConfiguration.GetBaseCharaCount(); ++i)
            {
                // Only the configuration's base character count is scanned, so it must not exceed
                // the slot count.
                if (m_slotList[i].IsOnGround)
                {
                    return true;
                }
            }
            return false;
        }

        public bool NeedReset()
        {
            return !m_formationModule.IsPetrified();
        }

        public bool IsInTargetShape() // always true since this formation has full control
        {
            return true;
        }

        public void ActivateFormationStart(IFormation previousFormation, float time = -1.0f)
        {
            // Motion is blocked and input interaction disabled before the base activation runs.
            m_formationModule.IsMotionBlocked = true;
            BrigadeInputManager.Instance.InteractionDisabled = true;
            base.ActivateFormationStart(previousFormation, time);
        }

        public void DeactivateFormation()
        {
            // Interaction stays disabled for the whole stay in this formation and is re-enabled
            // only here.
            BrigadeInputManager.Instance.InteractionDisabled = false;
            base.DeactivateFormation();
        }

        public void UpdateFormation()
        {
            if (!m_formationModule.IsPetrified())
            {
                // Motion returns as soon as petrification ends, before the formation itself is
                // left.
                m_formationModule.IsMotionBlocked = false;
            }
            base.UpdateFormation();
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            return true; // always has enough space
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            // One PetrifiedModule for the formation and one CharaPetrifiedModule per slot carrying
            // its index; the list is cleared first.
            PetrifiedModule formationModule = new PetrifiedModule();
            formationModule.SetFormation(this);
            m_formationModule = formationModule;

            // chara plugins
            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; ++i)
            {
                CharaPetrifiedModule charaModecule = new CharaPetrifiedModule();
                charaModecule.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(charaModecule);
            }
        }
    }
}
