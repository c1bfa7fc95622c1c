/*
 * Shows a comet effect while a comet formation is active. InitializeVariables takes the formation
 * from the module, re-initializes the shared updater with it on every call, and subscribes to the
 * comet state event only on the first call. On ACTIVATED an effect is spawned at the characters'
 * average center of mass and given that updater. TERMINATED or ABORTED stops the animation of the
 * effect stored by the last activation.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class CometEffectInput : FormationEffectInput
    {
        [NonSerialized]
        private CometFormation m_cometFormation;

        [NonSerialized]
        private OLOGfxEffect m_cometEffect;

        [NonSerialized]
        private ListenerMethod<CometFormation.ActivationState> m_cometFormationEventMethod;

        public ObjectId cometEffectId = new ObjectId("Comet effect Id", ObjectId.Usage.Animator);

        /// <summary>
        /// One updater instance is reused for every spawned comet effect, and InitializeVariables
        /// re-runs Init on it with the current formation, recreate calls included.
        /// </summary>
        [NonSerialized]
        private FormationEffectUpdater m_cometEffectUpdater = new FormationEffectUpdater();


        public CometEffectInput()
            : base()
        {
            m_cometFormationEventMethod = new ListenerMethod<CometFormation.ActivationState>(CometFormationEvent);
        }


        public override void InitializeVariables(bool recreateFormation)
        {
            base.InitializeVariables(recreateFormation);

            m_cometFormation = m_formationModule.Formation as CometFormation;
            m_cometEffectUpdater.Init(m_cometFormation);

            if (!recreateFormation)
            {
                m_cometFormation.SubscribeToCometStateEvent(m_cometFormationEventMethod);
            }
        }


        private void CometFormationEvent(CometFormation.ActivationState cometState)
        {
            switch (cometState)
            {
                case CometFormation.ActivationState.ACTIVATED:
                {
                    GameObject cometGameObj = EffectSystem.Instance.SpawnOLOGfxEffect(cometEffectId, m_cometFormation.GetAvgCharaCenterOfMass(), Quaternion.identity);
                    m_cometEffect = cometGameObj.GetComponent<OLOGfxEffect>();
                    m_cometEffect.SetEffectUpdater(m_cometEffectUpdater);
                }
                break;
                case CometFormation.ActivationState.TERMINATED:
                case CometFormation.ActivationState.ABORTED:
                {
                    m_cometEffect.StopAnimation();
                }
                break;
            }
        }
    }
}
