/*
 * Abstract base for a brigade formation: it keeps the ordered slot list of characters and forwards
 * lifecycle and per-frame work to a configuration, a controller, audio and effect inputs, and
 * formation and per-character modules that derived classes create or assign. The expected order
 * starts with SetFormationManager and ConfigureSlots, which fills the slots from the brigade,
 * allocates modules through the derived class and saves the slot rotation sides.
 * ActivateFormationStart and ActivateFormationComplete then bracket a transition, UpdateFormation
 * and FixedUpdateFormation run each frame, and DeactivateController with DeactivateFormation, or
 * BreakFormation, end it. Slot index i ties a character to per-character module i and to slot data
 * i of the configuration.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Storybook
{

    [System.Serializable]
    public abstract class FormationWrapper
    {

        /// <summary>
        /// Empty until SetFormationName writes the formation name into it.
        /// </summary>
        protected ObjectId m_formationId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
        /// <summary>
        /// Returned by GetFallbackFormationId; derived formations may overwrite it at activation.
        /// </summary>
        public ObjectId fallbackFormation = new ObjectId("Fallback Formation", ObjectId.Usage.Animator);

        [Header("Debug")]
        public bool addAtStart = false;

        [Header("Common")]
        public bool repositionNeededOnSelfTransition;

        /// <summary>
        /// Characters in slot order; ConfigureSlots rebuilds it from the brigade, and
        /// ShuffleCharacterInSlot reorders it at each activation.
        /// </summary>
        protected List<Character> m_slotList = new List<Character>();

        protected FormationModule m_formationModule;
        /// <summary>
        /// One module per slot, filled by AllocateCharaFormationModule; the update loops index
        /// m_slotList by this list's count, so both must have the same length.
        /// </summary>
        protected List<CharaFormationModule> m_charaFormationModuleList = new List<CharaFormationModule>();
        protected string m_formationName;

        protected FormationInterpolator m_formationInterpolator;
        protected FormationManager m_formationManager;

        protected IFormationConfiguration m_formationConfiguration;
        protected ICharacterController m_formationController;
        /// <summary>
        /// Both inputs stay null until a derived class assigns them, and activation, deactivation
        /// and updates dereference them.
        /// </summary>
        [System.NonSerialized] protected FormationAudioInput m_formationAudioInput = null;
        [System.NonSerialized] protected FormationEffectInput m_formationEffectInput = null;

        protected bool m_formationAvailable;

        protected bool m_isInTransition;

        /// <summary>
        /// Buffer size for physics queries that fill m_hitResultArray.
        /// </summary>
        protected const int HIT_RESULT_SIZE = 4;
        protected RaycastHit2D[] m_hitResultArray = new RaycastHit2D[HIT_RESULT_SIZE];

        /// <summary>
        /// Reason for the last refusal, set by CanBeActivated or by the derived physical check and
        /// not cleared on success.
        /// </summary>
        FailedFormationReason m_failedFormationReason;
        /// <summary>
        /// Both failure flags latch once per activation so that each failure callback runs at most
        /// once; ActivateFormationStart clears them.
        /// </summary>
        bool m_fallbackFormationFailed;
        bool m_formationFailed;

        /// <summary>
        /// Per-slot rotation behaviours captured by ConfigureSlots and written back when the
        /// previous formation does not hand over its own.
        /// </summary>
        List<RotationSide> m_originalRotationSideList = new List<RotationSide>();

        /// <summary>
        /// Ids of the specials this formation allows to start, managed by AddSpecial and
        /// RemoveSpecial.
        /// </summary>
        HashSet<ObjectId> m_specialIdSupportedSet = new HashSet<ObjectId>();

        protected FormationWrapper()
        {
        }


        protected virtual void RunTimeIntegrityCheck()
        {
            // Function only available to debug the code
        }

        protected virtual void RunTimeIntegrityCheckFixedUpdate()
        {
            // Function only available to debug the code
        }


        /// <summary>
        /// Derived classes report whether the formation fits physically, setting a failure reason
        /// when it does not.
        /// </summary>
        protected abstract bool CanBePhysicallyActivated();
        /// <summary>
        /// Must fill m_formationModule and create one per-character module per slot for the given
        /// count.
        /// </summary>
        protected abstract void AllocateCharaFormationModule(int moduleCount);
        protected abstract IFormation GetFormation();


        protected virtual void OnFormationFailCallback()
        {

        }

        protected virtual void OnFallbackFormationFailCallback()
        {

        }

        /// <summary>
        /// Support depends only on the brigade's character count, as judged by the configuration.
        /// </summary>
        public bool IsSupported(Brigade brigade)
        {
            return m_formationConfiguration.IsSupported(brigade.CharacterList.Count);
        }

        /// <summary>
        /// Uses the current formation module, so it must follow ConfigureSlots, which creates that
        /// module.
        /// </summary>
        public void SetupAudioInput(bool recreateFormation)
        {
            m_formationAudioInput.FormationModule = m_formationModule;
            m_formationAudioInput.InitializeVariables(recreateFormation);
        }

        public void SetupEffectInput(bool recreateFormation)
        {
            m_formationEffectInput.FormationModule = m_formationModule;
            m_formationEffectInput.InitializeVariables(recreateFormation);
        }

        public void SetFormationManager(FormationManager fm)
        {
            m_formationManager = fm;
        }

        public void SetFormationGameObject(GameObject formationGameObject)
        {
            m_formationConfiguration.SetFormationGameObject(formationGameObject);
        }

        public void SetFormationInterpolator(FormationInterpolator interpolator)
        {
            m_formationInterpolator = interpolator;
            m_formationConfiguration.SetFormationInterpolator(interpolator);
        }

        public FormationManager GetFormationManager()
        {
            return m_formationManager;
        }

        public ICharacterController GetFormationController()
        {
            return m_formationController;
        }

        public IFormationConfiguration GetFormationConfiguration()
        {
            return m_formationConfiguration;
        }

        public void SetFormationAvailable(bool value)
        {
            m_formationAvailable = value;
        }

        public bool IsFormationAvailable()
        {
            return m_formationAvailable;
        }

        /// <summary>
        /// Availability is checked first and recorded as NOT_AVAILABLE; only an available formation
        /// runs the physical test.
        /// </summary>
        public bool CanBeActivated()
        {
            if (!m_formationAvailable)
            {
                SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
                return false;
            }
            return CanBePhysicallyActivated();
        }

        public ObjectId GetFormationID()
        {
            return m_formationId;
        }

        public Collider2D GetFormationTrigger()
        {
            return m_formationConfiguration.FormationTrigger;
        }

        public Collider2D GetFormationTriggerTouchingCollider(LayerMask layerMask, float sizeScale = 1f)
        {
            // Assumes the trigger is a BoxCollider2D. The local offset is rotated by the z
            // rotation to find the world box centre, so offset (1,0) at 90 degrees becomes (0,1).
            // Size is scaled by sizeScale only, not by the transform's scale.
            BoxCollider2D triggerBoxCollider = m_formationConfiguration.FormationTrigger as BoxCollider2D;
            Vector3 offset = triggerBoxCollider.offset;
            float angle = triggerBoxCollider.transform.rotation.eulerAngles.z;
            offset = Quaternion.Euler(0, 0, angle) * offset;
            Vector3 position = triggerBoxCollider.transform.position + offset;
            Vector2 size = triggerBoxCollider.size * sizeScale;

            Color drawColor = Color.gray;
            float drawTime = Mathf.NegativeInfinity;
            Collider2D hitCollider = PhysicsUtility.TestOverlapBox(position, size, angle, layerMask, m_formationManager.drawCollisionActivationTest, drawColor, drawTime);

            return hitCollider;
        }

        /// <summary>
        /// Rotation behaviours are copied slot by slot from the previous formation when it asks for
        /// that; otherwise this formation's saved sides are restored, and with no previous
        /// formation neither happens. The shuffle settles the slot order before the controller and
        /// configuration start, so both receive the final order.
        /// </summary>
        public void ActivateFormationStart(IFormation previousFormation, float time = -1)
        {
            if (previousFormation != null)
            {
                if (previousFormation.ApplyRotationBehaviourToNextFormation())
                {
                    IFormationConfiguration previousFormationConfiguration = previousFormation.GetFormationConfiguration();
                    // Assumes the previous configuration has at least as many slots as this one.
                    for (int i = 0; i < m_formationConfiguration.GetSlotCount(); i++)
                    {
                        PositionCharacterData srcPosData = previousFormationConfiguration.GetPositionCharaData(i);
                        PositionCharacterData dstPosData = m_formationConfiguration.GetPositionCharaData(i);
                        dstPosData.rotationBehaviour = srcPosData.rotationBehaviour;
                    }
                }
                else
                {
                    RestoreCharaRotationSide();
                }
            }

            m_isInTransition = true;
            m_fallbackFormationFailed = false;
            m_formationFailed = false;

            ShuffleCharacterInSlot(previousFormation);

            IFormation currentFormation = GetFormation();
            ICharacterController previousController = (previousFormation == null) ? null : previousFormation.GetFormationController();
            m_formationController.StartController(previousController, m_slotList);
            m_formationConfiguration.ConfigurationStart(previousFormation, currentFormation, m_slotList, time);

            m_formationAudioInput.StartAudioInput(currentFormation.GetFormationID());
            m_formationEffectInput.StartEffectInput(currentFormation.GetFormationID());
        }

        public void ActivateFormationComplete()
        {
            // Runs once per transition; later calls do nothing until the next
            // ActivateFormationStart.
            if (m_isInTransition)
            {
                m_formationConfiguration.ConfigurationComplete(m_slotList);
                m_isInTransition = false;
            }
        }

        public void DeactivateController()
        {
            m_formationController.EndController(m_slotList);
            m_formationAudioInput.EndAudioInput();
            m_formationEffectInput.EndEffectInput();
        }

        public void DeactivateFormation()
        {
            m_formationConfiguration.RemoveConfiguration(m_slotList);
        }

        public void FreezeFormation()
        {
            for (int i = 0; i < m_slotList.Count; i++)
            {
                Character chara = m_slotList[i];
                chara.PhysicsFreeze();
            }
        }

        public void UnfreezeFormation()
        {
            for (int i = 0; i < m_slotList.Count; i++)
            {
                Character chara = m_slotList[i];
                chara.PhysicsUnfreeze();
            }
        }

        public void ResetSpeed()
        {
            for (int i = 0; i < m_slotList.Count; i++)
            {
                Character chara = m_slotList[i];
                chara.ResetSpeed();
            }
        }

        public void FixedUpdateFormation()
        {
            // Order per physics step: configuration, formation module, per-character modules, then
            // controller.
            m_formationConfiguration.FixedUpdateConfiguration(m_slotList);
            m_formationModule.FixedUpdateModule(GetFormation());

            for (int i = 0; i < m_charaFormationModuleList.Count; i++)
            {
                Character chara = m_slotList[i];
                CharaFormationModule charaFormationModule = m_charaFormationModuleList[i];
                charaFormationModule.FixedUpdateModule(chara);
            }

            m_formationController.FixedUpdateController();

            RunTimeIntegrityCheckFixedUpdate();
        }

        public void UpdateFormation()
        {
            m_formationModule.UpdateModule(GetFormation());

            for (int i = 0; i < m_charaFormationModuleList.Count; i++)
            {
                Character chara = m_slotList[i];
                CharaFormationModule charaFormationModule = m_charaFormationModuleList[i];
                charaFormationModule.UpdateModule(chara);
            }

            // While in transition the controller gets no update, but the modules and the audio and
            // effect inputs still update.
            if (!m_isInTransition)
            {
                m_formationController.UpdateController();
                RunTimeIntegrityCheck();
            }

            m_formationAudioInput.Update();
            m_formationEffectInput.Update();
        }

        public void MoveFormationTo(Vector3 position, bool moveFormationReference = true)
        {
            m_formationConfiguration.SetFormationPosition(position, moveFormationReference);
            m_formationConfiguration.TranslatePhysicsSlotToFormationPosition();
        }

        public void BreakFormation()
        {
            // Velocities are saved before deactivation and the joint changes below, which can
            // alter them, and are written back at the end.
            for (int i = 0; i < m_charaFormationModuleList.Count; i++)
            {
                CharaFormationModule charaFormationModule = m_charaFormationModuleList[i];
                charaFormationModule.SaveVelocity(m_slotList[i].RigidBody.velocity);
            }

            IFormation currentFormation = GetFormation();
            currentFormation.DeactivateController();
            currentFormation.DeactivateFormation();

            m_formationConfiguration.GetSlotParentObject().SetActive(true);

            // Chara Rigidbodies are set continuous, the slot gameobject are set discrete
            // When a slot gameobject is activated by resetting its transform, also their fixedJoint position targets are reset
            // Rigidbody chara is attracted by their slot new position with a weird oscillation 
            // Enabling and disabling their transform, a call to FixedUpdate is made and a force is applied to empty their position targets
            m_formationConfiguration.SetEnabledCharactersJoints(false);

            m_formationConfiguration.SetEnabledAdditionalJoints(false);
            m_formationConfiguration.RestoreRotation();
            m_formationConfiguration.DisableSlotRotation();


            // Velocity are used elsewhere as attraction force for the dynamic formation (a pseudo flocking during controllers explosion)
            // The formationModules performe an important operation in setting the velocity values for the rigidbodies
            for (int i = 0; i < m_charaFormationModuleList.Count; i++)
            {
                CharaFormationModule charaFormationModule = m_charaFormationModuleList[i];
                m_slotList[i].RigidBody.velocity = charaFormationModule.GetSavedVelocity();
            }
        }

        public Vector3 GetFormationPosition()
        {
            return m_formationConfiguration.GetFormationPosition();
        }

        public string GetFormationName()
        {
            return m_formationName;
        }

        public void SetFormationName(string formationName)
        {
            m_formationName = formationName;
            m_formationId.SetId(formationName);
        }

        public string GetFormationSlotsName()
        {
            return m_formationConfiguration.GetFormationSlotsName();
        }

        public int GetCharacterCount()
        {
            return m_slotList.Count;
        }

        public void PositionCharacters()
        {
            m_formationConfiguration.ApplyPositions(m_slotList);
        }

        public Character GetCharacterInSlot(int slotIndex)
        {
            // Indices at or beyond the slot count give null; a negative index throws from the List
            // indexer.
            if (slotIndex < m_slotList.Count)
                return m_slotList[slotIndex];
            return null;
        }

        public FormationModule GetFormationModule()
        {
            return m_formationModule;
        }

        public CharaFormationModule GetCharaFormationModuleInSlot(int slotIndex)
        {
            if (slotIndex < m_charaFormationModuleList.Count)
                return m_charaFormationModuleList[slotIndex];
            return null;
        }

        public void ConfigureSlots(Brigade brigade)
        {
            // Slots are refilled in brigade order, and the shuffle at activation reorders them.
            m_slotList.Clear();
            int brigadeCount = brigade.CharacterList.Count;
            for (int i = 0; i < brigadeCount; i++)
            {
                Character chara = brigade.CharacterList[i];
                m_slotList.Add(chara);

                // If this FormationWrapper is the first rotation it must be correctly setted as child of the brigade gameobject
                if (m_formationManager.GetActiveFormation() == this)
                    chara.gameObject.transform.parent = brigade.gameObject.transform;
            }

            // Modules are allocated before SetupConfiguration so the configuration receives the
            // full module set, and rotation sides are saved last to capture the configured values.
            AllocateCharaFormationModule(brigadeCount);
            m_formationConfiguration.SetupConfiguration(m_slotList, m_formationModule, m_charaFormationModuleList);

            m_formationController.SetupController(GetFormation());

            SaveCharaRotationSide();
        }

        public bool IsInTransition()
        {
            return m_isInTransition;
        }

        public void ApplyDamageImpulseToFormation(Vector2 damageImpulse, out Vector2 damageImpulseForChara)
        {
            // The full impulse passes through to the character unchanged.
            damageImpulseForChara = damageImpulse;
        }

        public void ApplyDamageForceToFormation(Vector2 damageForce, out Vector2 damageForceForChara)
        {
           damageForceForChara = damageForce;
        }

        public ObjectId GetFallbackFormationId()
        {
            return fallbackFormation;
        }

        public void OnFallbackFormationFail()
        {
            // Latches so the callback runs only once until ActivateFormationStart clears the flag.
            if (!m_fallbackFormationFailed)
            {
                m_fallbackFormationFailed = true;
                OnFallbackFormationFailCallback();
            }
        }


        public bool ApplyRotationBehaviourToNextFormation()
        {
            // When the previous formation returns false here, the next formation restores its own
            // saved rotation sides.
            return false;
        }

        
        public bool CopyCharaOrderToNextFormation()
        {
            // When the previous formation returns false here, the next formation shuffles its
            // slots randomly instead of copying this order.
            return false;
        }

        public void OnFormationFail()
        {
            if (!m_formationFailed)
            {
                m_formationFailed = true;
                OnFormationFailCallback();
            }
        }

        public bool IsFormationFailed()
        {
            return m_formationFailed;
        }

        public FailedFormationReason GetFailedFormationReason()
        {
            return m_failedFormationReason;
        }

        public bool IsFallbackFormationFailed()
        {
            return m_fallbackFormationFailed;
        }

        public void LastFrameUpdate()
        {
            m_formationModule.LastFrameUpdate();
            for (int i = 0; i < m_charaFormationModuleList.Count; i++)
                m_charaFormationModuleList[i].LastFrameUpdate();
        }
        
        public bool IsRepositionNeededOnSelfTransition()
        {
            return repositionNeededOnSelfTransition;
        }


        /// <summary>
        /// Averages the ground direction angles of the grounded characters in radians, then
        /// converts the result to degrees, so directions at 10 and 20 degrees give 15. Returns 0
        /// when no character is grounded.
        /// </summary>
        public float GetAvgCharaGroundAngle()
        {
            float angle = 0;
            int angleCount = 0;

            for (int i = 0; i < GetCharacterCount(); i++)
            {
                Character chara = GetCharacterInSlot(i);

                if (chara.IsOnGround)
                {
                    angleCount++;
                    angle += Mathf.Atan2(chara.GroundDirectionRight.y, chara.GroundDirectionRight.x);
                }
            }

            if (angleCount > 0)
            {
                angle /= angleCount;
                angle *= Mathf.Rad2Deg;
            }

            return angle;
        }


        /// <summary>
        /// Mean of the rigidbodies' world centres of mass; expects at least one character, since it
        /// divides by the count.
        /// </summary>
        public Vector2 GetAvgCharaCenterOfMass()
        {
            Vector2 centerOfMass = Vector2.zero;

            for (int i = 0; i < GetCharacterCount(); i++)
            {
                Character chara = GetCharacterInSlot(i);

                centerOfMass += chara.RigidBody.worldCenterOfMass;
            }

            centerOfMass /= GetCharacterCount();

            return centerOfMass;
        }

        public bool CanStartSpecial(ObjectId specialId)
        {
            return m_specialIdSupportedSet.Contains(specialId);
        }

        public void AddSpecial(ObjectId specialId)
        {
            m_specialIdSupportedSet.Add(specialId);

        }

        public void RemoveSpecial(ObjectId specialId)
        {
            m_specialIdSupportedSet.Remove(specialId);
        }

        public bool DebugAddAtStart()
        {
            return addAtStart;
        }

        public bool IsFormationOnCeil()
        {
            for (int i = 0; i < m_slotList.Count; i++)
            {
                if (m_slotList[i].IsOnCeil)
                    return true;
            }
            return false;
        }

        #region Protected Functions

        protected virtual void ShuffleCharacterInSlot(IFormation previousFormation)
        {
            for (int i = 0; i < m_slotList.Count; i++)
            {
                // The check runs per slot. When the previous formation hands over its order, slot
                // i takes its character i; otherwise slot i swaps with a random slot in
                // 0..count-1, since the integer Random.Range excludes its upper bound. Example:
                // with three slots, i 0 drawing 2 swaps the first and last characters.
                if (previousFormation != null && previousFormation.CopyCharaOrderToNextFormation())
                {
                    Character chara = previousFormation.GetCharacterInSlot(i);
                    m_slotList[i] = chara;
                }
                else
                {
                    int index = Random.Range(0, m_slotList.Count);
                    Character t = m_slotList[i];
                    m_slotList[i] = m_slotList[index];
                    m_slotList[index] = t;
                }
            }
        }

        /// <summary>
        /// Replaces the slot order with a copy of the given list.
        /// </summary>
        void CopyCharacterSlotOrder(List<Character> toCopy)
        {
            m_slotList.Clear();
            foreach (Character chara in toCopy)
            {
                m_slotList.Add(chara);
            }
        }

        protected void SetFailedFormationReason(FailedFormationReason reason)
        {
            m_failedFormationReason = reason;
        }

        /// <summary>
        /// Only the first hitCount entries are read; a hit blocks when its collider exists, is not
        /// a trigger and has no OneWayBody component.
        /// </summary>
        protected bool HitBlockingObject(int hitCount, RaycastHit2D[] hitResultArray)
        {
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit2D hitResult = hitResultArray[i];
                if ((hitResult.collider != null) && !hitResult.collider.isTrigger
                    && hitResult.collider.gameObject.GetComponent<OneWayBody>() == null)
                    return true;
            }
            return false;
        }

        protected bool HitBlockingObject(int hitCount, Collider2D[] colliderArray)
        {
            for (int i = 0; i < hitCount; i++)
            {
                Collider2D collider = colliderArray[i];
                if ((collider != null) && !collider.isTrigger
                    && collider.gameObject.GetComponent<OneWayBody>() == null)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// One entry per configuration slot, in slot order.
        /// </summary>
        void SaveCharaRotationSide()
        {
            m_originalRotationSideList.Clear();
            for (int i = 0; i < m_formationConfiguration.GetSlotCount(); i++)
            {
                PositionCharacterData posData = m_formationConfiguration.GetPositionCharaData(i);
                m_originalRotationSideList.Add(posData.rotationBehaviour);
            }
        }


        /// <summary>
        /// Relies on the snapshot from ConfigureSlots covering every current slot.
        /// </summary>
        void RestoreCharaRotationSide()
        {
            for (int i = 0; i < m_formationConfiguration.GetSlotCount(); i++)
            {
                PositionCharacterData posData = m_formationConfiguration.GetPositionCharaData(i);
                posData.rotationBehaviour = m_originalRotationSideList[i];
            }
        }

        #endregion

    }
}
