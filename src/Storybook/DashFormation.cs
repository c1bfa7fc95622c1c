/*
 * Runs the dash formation, a timed horizontal move gated by an ISpecial and bound to one
 * character. ActivationRequest stores the direction and duration; CanBePhysicallyActivated casts a
 * short box that way and, if clear, consumes the special. On start the configuration is rotated
 * toward the dash side, the dash character is moved to the leading end of the slots, and ACTIVATED
 * is published; each fixed step then adds to m_exitTime until it passes the duration and NeedReset
 * reports true. DeactivateFormation restores rotation and publishes TERMINATED.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class DashFormation : FormationWrapper, IFormation
    {
        [Header("Dash")]
        private static string DASH_FORMATION_NAME = "DashFormation";
        public static ObjectId DASH_FORMATION_ID = new ObjectId( DASH_FORMATION_NAME, ObjectId.Usage.Animator );
        public enum ActivationState { ACTIVATED, TERMINATED };
        private EventPublisher<ActivationState> m_dashStateEvent = new EventPublisher<ActivationState>(3);

        /// <summary>
        /// Runtime-only state kept out of serialization: duration and elapsed time of the current
        /// dash, the special and its character id, and the pending request with its direction.
        /// </summary>
        [NonSerialized]
        private float m_dashDuration;
        [NonSerialized]
        private float m_exitTime;
        [NonSerialized]
        private ISpecial m_dashSpecial;
        [NonSerialized]
        private ObjectId m_dashCharaId = new ObjectId(String.Empty, ObjectId.Usage.Animator);
        [NonSerialized]
        private bool m_activationRequest;
        [NonSerialized]
        private CharacterSide m_dashDirection;

        public DashController dashController = new DashController();
        public DashConfiguration dashConfiguration = new DashConfiguration();
        public DashAudioInput dashAudioInput = new DashAudioInput();
        public DashEffectInput dashEffectInput = new DashEffectInput();

        public DashFormation()
        {
            SetFormationName( DASH_FORMATION_NAME );
            m_formationConfiguration = dashConfiguration;
            m_formationController = dashController;
            m_formationAudioInput = dashAudioInput;
            m_formationEffectInput = dashEffectInput;
        }

        public bool IsActivationRequest()
        {
            return m_activationRequest;
        }

        public void SubscribeToDashStateEvent(
            ListenerMethod<ActivationState> stateEventDelegate)
        {
            if (m_dashStateEvent.ContainsListenerMethod(stateEventDelegate))
            {
                return;
            }

            m_dashStateEvent.AddListenerMethod(stateEventDelegate);
        }
        
        public void UnsubscribeFromDashStateEvent(
            ListenerMethod<ActivationState> stateEventDelegate)
        {
            m_dashStateEvent.RemoveListenerMethod(stateEventDelegate);
        }
        
        public void SetDashSpecial(ISpecial dashSpecial)
        {
            m_dashSpecial = dashSpecial;
            m_dashCharaId.SetId(m_dashSpecial.GetAssociatedCharaId());
        }
        
        public void ActivationRequest(CharacterSide direction, float dashDuration)
        {
            // A pending request is not overwritten, so the first direction and duration hold until
            // ActivateFormationStart clears the flag; a locked special stores nothing.
            if (!m_activationRequest)
            {
                if (m_dashSpecial.IsUnlocked())
                {
                    m_dashDirection = direction;
                    m_dashDuration = dashDuration;
                    m_activationRequest = true;
                }
            }
        }

        public bool IsFormationOnGround()
        {
            //atm we use what characters are touching the ground 
            //to determine if the formation should be deactivated
            //so if any of them is touching the ground deactivate the formation
            //this means that detecting the ground through the collider is not enough
            for (int i = 0; i < m_slotList.Count; ++i)
            {
                if (m_slotList[i].IsOnGround)
                    return true;
            }
            return false;
        }

        public bool NeedReset()
        {
            // Strict comparison: with m_exitTime equal to the duration, as ForceAbort leaves it,
            // this reports true once the next fixed step adds time.
            return m_exitTime > m_dashDuration;
        }
        
        public bool IsInTargetShape()
        {
            return !NeedReset();
        }

        public void ForceAbort()
        {
            m_exitTime = m_dashDuration;
        }

        protected override void RunTimeIntegrityCheckFixedUpdate()
        {
            // Counted in fixed steps, not frames, so dash length follows physics time.
            m_exitTime += Time.fixedDeltaTime;
        }

        public void ActivateFormationStart(IFormation previousFormation, float time = -1.0f)
        {
            m_activationRequest = false;
            m_exitTime = 0.0f;

            // Rotation is configured before the base start so the formation builds facing the dash
            // side.
            dashConfiguration.ConfigureRotation(m_dashDirection);
            
            base.ActivateFormationStart(previousFormation, time);
            m_dashStateEvent.FireEvent(ActivationState.ACTIVATED);
        }
        
        public void DeactivateFormation()
        {
            // Rotation is reset before the base deactivation, and TERMINATED is published after
            // it.
            dashConfiguration.ResetRotation();

            base.DeactivateFormation();
            m_dashStateEvent.FireEvent(ActivationState.TERMINATED);
        }

        public CharacterSide GetDirection()
        {
            return m_dashDirection;
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            // check if something is in the way
            var formationPosition = (Vector2) GetFormationPosition();
            var shapeOffset = (Vector2) dashConfiguration.GetStaticFormationOffset();
            // The box is lifted by scaling the y offset by 1.35 and shrunk to 90 percent of the
            // static size, then cast 0.05 units toward the dash side; only a non-trigger collider
            // blocks.
            shapeOffset.Set(shapeOffset.x, shapeOffset.y * 1.35f);

            var direction = m_dashDirection == CharacterSide.RIGHT ? Vector2.right : Vector2.left;
            var origin = formationPosition + shapeOffset;
            var size = (Vector2) (dashConfiguration.GetStaticFormationSize() * 0.9f);
            var occlusion = PhysicsUtility.TestBoxCollision(origin,
                size,
                0.0f,
                direction,
                0.05f,
                m_formationManager.layersMaskFormationChange,
                m_formationManager.drawCollisionActivationTest,
                Color.blue);
            
            var isClear = occlusion.collider == null || occlusion.collider.isTrigger;
            if (!isClear)
            {
                SetFailedFormationReason(FailedFormationReason.PHYSICAL);
                m_activationRequest = false;
            }
            else
            {
                // The special is spent only when the path is clear; either failure clears the
                // pending request so it is not retried.
                isClear = m_dashSpecial.TryUse();
                if (!isClear)
                {
                    SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
                    m_activationRequest = false;
                }
            }
            
            return isClear;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            var formationModule = new DashModule();
            formationModule.SetFormation(this);
            
            m_formationModule = formationModule;
            // Cleared first so repeated calls rebuild rather than append; each CharaDashModule
            // learns its slot index.
            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; ++i)
            {
                var m = new CharaDashModule();
                m.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(m);
            }
        }
        
        protected override void ShuffleCharacterInSlot(IFormation previousFormation)
        {
            // Reads from previousFormation, not m_slotList, so shifting entries in place never
            // overwrites a character before it is copied.
            for (var i = 0; i < m_slotList.Count; ++i)
            {
                var slot = i;
                var chara = previousFormation.GetCharacterInSlot(slot);
                if (chara.characterId == m_dashCharaId)
                {
                    if (m_dashDirection == CharacterSide.LEFT)
                    {
                        // Example for LEFT with previous slots A, B, C, D and C as dash character
                        // at i = 2: slots 2 and 1 take B and A, slot 3 keeps D, and slot 0 gets C,
                        // giving C, A, B, D.
                        for (var j = i; j > 0; --j)
                        {
                            var currSlot = j;
                            var prevSlot = currSlot - 1;
                            m_slotList[currSlot] = previousFormation.GetCharacterInSlot(prevSlot);
                        }

                        for (var j = i + 1; j < m_slotList.Count; ++j)
                        {
                            var prevSlot = j;
                            m_slotList[j] = previousFormation.GetCharacterInSlot(prevSlot);
                        }

                        m_slotList[0] = chara;
                    }
                    else
                    {
                        // For RIGHT with the same input: slot 2 takes D, slots 0 and 1 keep A and
                        // B, and the last slot gets C, giving A, B, D, C.
                        for (var j = i; j < m_slotList.Count - 1; ++j)
                        {
                            var currSlot = j;
                            var prevSlot = currSlot + 1;
                            m_slotList[currSlot] = previousFormation.GetCharacterInSlot(prevSlot);
                        }

                        for (var j = 0; j < i; ++j)
                        {
                            var prevSlot = j;
                            m_slotList[j] = previousFormation.GetCharacterInSlot(prevSlot);
                        }

                        m_slotList[m_slotList.Count - 1] = chara;
                    }
                    // Only the first match is used; if the dash character is absent this method
                    // leaves the slot list unchanged.
                    break;
                }
            }
        }
    }
}
