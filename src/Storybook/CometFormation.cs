/*
 * Runs the comet formation, a special move tied to one character and gated by an ISpecial that
 * must be unlocked and then consumed. ActivationRequest raises a pending request;
 * CanBePhysicallyActivated needs exactly eight slots and a clear overlap box before spending the
 * special, and clears the request on failure. ActivateFormationStart records the previous
 * formation as fallback and publishes ACTIVATED; DeactivateFormation publishes TERMINATED, or
 * ABORTED after ForceAbort. A reset is needed as soon as any character lands or an abort is
 * forced.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class CometFormation : FormationWrapper, IFormation
    {
        [Header("Comet")]
        private static string COMET_FORMATION_NAME = "CometFormation";
        public static ObjectId COMET_FORMATION_ID = new ObjectId(COMET_FORMATION_NAME, ObjectId.Usage.Animator);
        public enum ActivationState { ACTIVATED, TERMINATED, ABORTED };
        /// <summary>
        /// Sized with ABORTED + 1, the count of ActivationState values, 3.
        /// </summary>
        private EventPublisher<ActivationState> m_cometStateEvent = new EventPublisher<ActivationState>((int)ActivationState.ABORTED+1);

        private ISpecial m_cometSpecial;
        /// <summary>
        /// Starts empty and takes the special's character id in SetCometSpecial, which must run
        /// before ActivationRequest or CanBePhysicallyActivated because both dereference
        /// m_cometSpecial.
        /// </summary>
        private ObjectId m_cometCharaId = new ObjectId(String.Empty, ObjectId.Usage.Animator);
        private float m_initPhaseDuration;
        private bool m_activationRequest;
        private bool m_forceAbort;

        public CometController cometController = new CometController();
        public CometConfiguration cometConfiguration = new CometConfiguration();
        public CometAudioInput cometAudioInput = new CometAudioInput();
        public CometEffectInput cometEffectInput = new CometEffectInput();
        
        public CometFormation()
        {
            SetFormationName( COMET_FORMATION_NAME );
            m_formationConfiguration = cometConfiguration;
            m_formationController = cometController;
            m_formationAudioInput = cometAudioInput;
            m_formationEffectInput = cometEffectInput;
        }

        public bool IsActivationRequest()
        {
            return m_activationRequest;
        }
        
        public void SubscribeToCometStateEvent(
            ListenerMethod<ActivationState> stateEventDelegate)
        {
            // Adding the same delegate twice is ignored, so each listener gets one callback per
            // event.
            if (m_cometStateEvent.ContainsListenerMethod(stateEventDelegate))
            {
                return;
            }

            m_cometStateEvent.AddListenerMethod(stateEventDelegate);
        }

        public void UnsubscribeFromCometStateEvent(
            ListenerMethod<ActivationState> stateEventDelegate)
        {
            m_cometStateEvent.RemoveListenerMethod(stateEventDelegate);
        }
        
        public void SetCometSpecial(ISpecial cometSpecial)
        {
            m_cometSpecial = cometSpecial;
            m_cometCharaId.SetId(m_cometSpecial.GetAssociatedCharaId());
        }

        public float GetInitPhaseDuration()
        {
            return m_initPhaseDuration;
        }
        
        public void ActivationRequest()
        {
            // Repeated requests while one is pending are ignored and a locked special leaves the
            // flag unset; the configuration build time is captured here for GetInitPhaseDuration.
            if (!m_activationRequest)
            {
                if (m_cometSpecial.IsUnlocked())
                {
                    m_activationRequest = true;
                    m_initPhaseDuration = m_formationConfiguration.GetConfigurationBuildTime();
                }
            }
        }

        public bool IsFormationOnGround()
        {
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
            // Any character on ground ends the comet, not just slot 0.
            return m_forceAbort || IsFormationOnGround();
        }

        public bool IsInTargetShape()
        {
            return !NeedReset();
        }
        
        public void ForceAbort()
        {
            m_forceAbort = true;
        }

        public float GetDistaceCovered()
        {
            return cometController.GetDistanceCovered();   
        }
        
        public void ActivateFormationStart(IFormation previousFormation, float time = -1.0f)
        {
            m_activationRequest = false;
            m_forceAbort = false;
            // Flags are cleared before the base start, and ACTIVATED is published only after it so
            // listeners see the formation already started.
            fallbackFormation.SetId(previousFormation.GetFormationID());

            base.ActivateFormationStart(previousFormation, time);
            m_cometStateEvent.FireEvent(ActivationState.ACTIVATED);
        }

        public void DeactivateFormation()
        {
            base.DeactivateFormation();
            // m_forceAbort stays set until the next ActivateFormationStart, so it decides the
            // reported outcome here.
            var finalState = !m_forceAbort ? ActivationState.TERMINATED : ActivationState.ABORTED;
            m_cometStateEvent.FireEvent(finalState);
        }

        public bool ApplyRotationBehaviourToNextFormation()
        {
            return true;
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            // Any slot count other than 8 fails with NOT_AVAILABLE and leaves the pending request
            // as it is.
            if (m_slotList.Count == 8)
            {
                var formationTrigger = cometConfiguration.FormationTrigger as BoxCollider2D;
                var triggerObj = formationTrigger.gameObject;
                var shapeOffset = cometConfiguration.GetStaticFormationOffset();
                shapeOffset.Set(shapeOffset.x, shapeOffset.y * 1.2f, shapeOffset.z);
                var col = PhysicsUtility.TestOverlapBox(
                    (Vector2) triggerObj.transform.position + (Vector2) shapeOffset,
                    (Vector2) cometConfiguration.GetStaticFormationSize(),
                    0.0f,
                    m_formationManager.layersMaskFormationChange,
                    m_formationManager.drawCollisionActivationTest,
                    Color.gray);

                // Only a non-trigger collider blocks; the box is the static size at the trigger
                // position plus the offset with y scaled by 1.2.
                var isClear = col == null || col.isTrigger;
                if (!isClear)
                {
                    SetFailedFormationReason(FailedFormationReason.PHYSICAL);

                    var halfSize = cometConfiguration.GetStaticFormationSize();
                    // On a block the formation is moved to the trigger position shifted down by
                    // half of size.y minus sizeModifier.y, x unchanged; e.g. size.y 4 and
                    // sizeModifier.y 1 move it 1.5 down.
                    halfSize.Set(0.0f, -(halfSize.y - cometConfiguration.sizeModifier.y) * 0.5f, 0.0f);
                    var startPosition = (Vector2) triggerObj.transform.position + (Vector2)halfSize;
                    m_formationConfiguration.SetFormationPosition(startPosition, true);
                    m_activationRequest = false;
                }
                else
                {
                    // The special is consumed only after the space test passes, so a blocked
                    // attempt does not spend it.
                    isClear = m_cometSpecial.TryUse();
                    if (!isClear)
                    {
                        SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
                        m_activationRequest = false;
                    }
                }
                
                return isClear;
            }
            
            SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
            return false;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            var formationModule = new CometModule();
            formationModule.SetFormation(this);
            
            m_formationModule = formationModule;
            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; ++i)
            {
                var m = new CharaCometModule();
                m.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(m);
            }
        }

        protected override void ShuffleCharacterInSlot(IFormation previousFormation)
        {
            //gather comet character
            for (var i = 0; i < m_slotList.Count; ++i)
            {
                var chara = m_slotList[i];
                // Swaps the comet character into slot 0; if it is absent, slot 0 keeps its
                // character.
                if (chara.characterId == m_cometCharaId)
                {
                    m_slotList[i] = m_slotList[0];
                    m_slotList[0] = chara;
                    break;
                }
            }
            
            for (int i = 1; i < m_slotList.Count; ++i)
            {
                // Random.Range with int arguments excludes the maximum, so swaps stay within slots
                // 1 to Count-1 and never disturb slot 0.
                int randomIndex = UnityEngine.Random.Range(1, m_slotList.Count);
                //Swap
                Character temp = m_slotList[i];
                m_slotList[i] = m_slotList[randomIndex];
                m_slotList[randomIndex] = temp;
            }
        }        
    }
}
