/*
 * Implements the standard formation: slots 0 to GetBaseCharaCount-1 form the base line, and the
 * slots after them, up to GetSlotCount, form the top line. The constructor wires this formation's
 * configuration, controller, audio and effect objects into the FormationWrapper fields. Each
 * UpdateFormation first works out which characters hang over an edge and which pull, then runs the
 * base update. RunTimeIntegrityCheck flags a broken shape and times how long it stays broken,
 * which NeedReset compares with resetAfterTime. CanBePhysicallyActivated box-casts the formation
 * footprint before the formation may switch in.
 */
using UnityEngine;
using System;

namespace Storybook
{
    /// <summary>
    /// Implementation of the IFormation for the standard formation
    /// </summary>
    [Serializable]
    public class StandardFormation : FormationWrapper, IFormation
    {
        [Header("Standard")]
        static string STANDARD_FORMATION_NAME = "StandardFormation";
        /// <summary>
        /// Built from STANDARD_FORMATION_NAME, the same string the constructor passes to
        /// SetFormationName.
        /// </summary>
        public static ObjectId STANDARD_FORMATION_ID = new ObjectId( STANDARD_FORMATION_NAME , ObjectId.Usage.Animator);

        /// <summary>
        /// Required x gap between adjacent grounded base characters: with chara0 at x=1.0 and
        /// chara1 at x=1.15, 1.0 + 0.2 &gt; 1.15, so the shape counts as broken.
        /// </summary>
        public float shapeThreshold = 0.2f;
        /// <summary>
        /// In degrees; only its value at construction time feeds m_hangAngleCos.
        /// </summary>
        public float hangAngle = 20.0f;

        /// <summary>
        /// Seconds the shape may stay broken before NeedReset returns true.
        /// </summary>
        public float resetAfterTime = 0.4f;

        /// <summary>
        /// The constructor copies these four references into the base fields, so assigning new
        /// objects to them later does not reach the base class.
        /// </summary>
        public StandardController standardController = new StandardController();
        public StandardConfiguration standardConfiguration = new StandardConfiguration();
        public StandardAudioInput standardAudioInput = new StandardAudioInput();
        public StandardEffectInput standardEffectInput = new StandardEffectInput();

         bool   m_formationBroken = false;
         /// <summary>
         /// Adds up the continuous time the shape has been broken and drops back to zero on any
         /// intact check.
         /// </summary>
         float  m_brokenTime = 0.0f;
        
         /// <summary>
         /// Cosine of hangAngle, for example about 0.94 for 20 degrees, compared against the x
         /// component of a unit direction in CheckLineSuspended.
         /// </summary>
         float  m_hangAngleCos;

        public StandardFormation()
        {
            SetFormationName(STANDARD_FORMATION_NAME);

            this.m_formationConfiguration = standardConfiguration;
            this.m_formationController = standardController;
            this.m_formationAudioInput = standardAudioInput;
            this.m_formationEffectInput = standardEffectInput;

            m_hangAngleCos = Mathf.Cos(Mathf.Deg2Rad * hangAngle);
        }


        public bool IsActivationRequest()
        {
            return Brigade.BrigadeInputManager.StandardActivation;
        }
        /// <summary>
        /// True as soon as any one of the first GetSlotCount slots is grounded.
        /// </summary>
        public bool IsFormationOnGround()
        {
            for (int  i = 0; i < standardConfiguration.GetSlotCount(); i++)
            {
                if (m_slotList[i].IsOnGround)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// For example, after 0.5 s of continuous breakage 0.5 &gt; 0.4 holds and a reset is
        /// requested.
        /// </summary>
        public bool NeedReset()
        {
            return m_brokenTime > resetAfterTime;
        }
        public bool IsInTargetShape()
        {
            return !m_formationBroken;
        }

        /// <summary>
        /// While the formation module is hanging the shape is never flagged as broken. Otherwise it
        /// breaks when grounded base characters are out of left-to-right order or closer than
        /// shapeThreshold, or when any top character touches the ground.
        /// </summary>
        protected override void RunTimeIntegrityCheck()
        {
            m_formationBroken = false;

            bool isCharaActerInFormationHang = m_formationModule.IsHanging;
            if (!isCharaActerInFormationHang)
            {
                int baseCharacterCount = standardConfiguration.GetBaseCharaCount();
                // Pairs are checked only when both characters are grounded, so an airborne
                // neighbour never breaks the order test.
                for (int i = 0; i < baseCharacterCount - 1; i++)
                {
                    Character chara0 = m_slotList[i];
                    Character chara1 = m_slotList[i + 1];
                    if (chara0.IsOnGround && chara1.IsOnGround)
                    {
                        Vector3 charaPosition = chara0.transform.position;
                        if (charaPosition.x + shapeThreshold > chara1.transform.position.x)
                        {
                            m_formationBroken = true;
                            break;
                        }
                    }
                }

                if (!m_formationBroken)
                {
                    int topCharacterCount = standardConfiguration.GetTopCharaCount();
                    for (int i = 0; i < topCharacterCount; i++)
                    {
                        // Top characters are stored directly after the base characters in
                        // m_slotList.
                        Character chara = m_slotList[baseCharacterCount + i];
                        if (chara.IsOnGround)
                        {
                            m_formationBroken = true;
                            break;
                        }
                    }
                }
            }
           

            // Any single intact check resets the timer, so only uninterrupted breakage can reach
            // resetAfterTime.
            if (m_formationBroken)
            {
                m_brokenTime += Time.deltaTime;
            }
            else
            {
                m_brokenTime = 0.0f;
            }
        }


        public void ActivateFormationStart(IFormation previousFormation , float time = -1.0f)
        {
            // Clears the timer so breakage left over from an earlier activation cannot trigger an
            // immediate reset.
            m_brokenTime = 0.0f;
            base.ActivateFormationStart(previousFormation , time);
        }

        public void UpdateFormation()
        {
            // The hanging and pulling flags are computed before the base update runs in the same
            // frame.
            CheckFormationSuspend();

            base.UpdateFormation();
        }

        protected override IFormation GetFormation()
        {
            return this;
        }

        /// <summary>
        /// Refuses while the active formation is hanging. Otherwise it casts a box shaped like the
        /// static formation, rotated to the average ground angle, and fails with PHYSICAL when a
        /// blocking object is hit.
        /// </summary>
        override protected bool CanBePhysicallyActivated()
        {
            IFormation activeFormation = m_formationManager.GetActiveFormation();

            if (activeFormation != null && activeFormation.GetFormationModule().IsHanging)
            {
                SetFailedFormationReason(FailedFormationReason.HANGING);
                return false;
            }

            Vector2 position = GetFormationPosition();
            float angle  = GetAvgCharaGroundAngle();

            float charaRadius        = GetCharacterInSlot(0).groundCheckerRadius;

            Vector2 staticFormationOffset = standardConfiguration.GetStaticFormationOffset();
            // Raises the offset: with offset (0, 1) and a character radius of 0.25 it becomes (0,
            // 1.6).
            staticFormationOffset.Set(staticFormationOffset.x, staticFormationOffset.y * 1.35f + charaRadius);
            // Quaternion.Euler takes degrees, so the angle is used without conversion here.
            staticFormationOffset = Quaternion.Euler(0.0f, 0.0f, angle) * staticFormationOffset;
            Vector2 castDirection = Vector2.down;
            Vector2 centerCastPosition = position + staticFormationOffset;
            // The box is shrunk to 90% of the static formation size.
            Vector2 size = standardConfiguration.GetStaticFormationSize() * 0.9f;

            int collisionResult = PhysicsUtility.TestBoxCollisionAllNonAlloc(centerCastPosition,
                                                                             size, 
                                                                             angle, 
                                                                             castDirection, 
                                                                             m_hitResultArray, 
                                                                             charaRadius ,
                                                                             m_formationManager.layersMaskFormationChange,
                                                                             m_formationManager.drawCollisionActivationTest,
                                                                             Color.blue );

    
            bool noCollisionFound = !HitBlockingObject(collisionResult,   m_hitResultArray ); 
       
            if (!noCollisionFound)
            {
                 SetFailedFormationReason( FailedFormationReason.PHYSICAL);
            }
            return noCollisionFound;
        }

        /// <summary>
        /// Creates one shared StandardModule plus one CharaStandardModule for each slot, each
        /// tagged with its slot index.
        /// </summary>
        protected override void AllocateCharaFormationModule( int moduleCount)
        {
            StandardModule module = new StandardModule();
            module.SetFormation(this);
            this.m_formationModule = module;

            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; i++)
            {
                CharaStandardModule charaModule = new CharaStandardModule();
                charaModule.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(charaModule);
            }

        }

        /// <summary>
        /// The top line is only examined when the base line is not suspended.
        /// </summary>
        void CheckFormationSuspend()
        {
            bool if0 = CheckFormationSuspendBase();
            if (!if0)
            {
                CheckFormationSuspendTop();
            }
        }

        /// <summary>
        /// Walks the base line from left to right, marking each non-hanging character as pulling
        /// when the line is suspended and passing a pull side from one character to the next. Each
        /// result is mirrored onto the top slot at i + baseCharacterCount when that slot exists.
        /// </summary>
        bool CheckFormationSuspendBase()
        {
            int baseCharacterCount = standardConfiguration.GetBaseCharaCount();
            bool baseLineSuspended = CheckLineSuspended(0, baseCharacterCount );
           
            bool isOnEdge = false;
            bool isLastPullingOnRight = false;
            CharacterSide lastPullSide = CharacterSide.LEFT;
            int characterCount = GetCharacterCount();
            for (int i = 0; i < baseCharacterCount; i++)
            {
                CharaFormationModule module = GetCharaFormationModuleInSlot(i);
                module.IsCharaPulling = baseLineSuspended && !module.IsCharaHanging;

                // A character just right of a hanging one pulls to the RIGHT. After a pulling
                // character, the side carries on; otherwise the module keeps the side it already
                // had.
                if (isOnEdge)
                {
                    module.PullSide = isOnEdge ? CharacterSide.RIGHT : CharacterSide.LEFT;
                }
                else if( isLastPullingOnRight)
                {
                    module.PullSide = lastPullSide;
                }
                isLastPullingOnRight = module.IsCharaPulling;
                lastPullSide = module.PullSide;
                isOnEdge = module.IsCharaHanging;

                int topSlot = i + baseCharacterCount;
                if (topSlot < characterCount)
                {
                    CharaFormationModule topModule = GetCharaFormationModuleInSlot(topSlot);
                    topModule.IsCharaPulling    = module.IsCharaPulling;
                    topModule.PullSide          = module.PullSide;
                    topModule.IsCharaHanging    = module.IsCharaHanging;
                }
            }

            return baseLineSuspended;

        }

        /// <summary>
        /// Same pass as the base line, over slots baseCount to slotCount-1. When the top line is
        /// suspended, every base character is marked as hanging and not pulling.
        /// </summary>
        bool CheckFormationSuspendTop()
        {
            int baseCount = standardConfiguration.GetBaseCharaCount();
            int slotCount = standardConfiguration.GetSlotCount();
            bool topLineSuspended = CheckLineSuspended(baseCount , slotCount);

            bool isOnEdge = false;
            bool isLastPullingOnRight = false;
            CharacterSide lastPullSide = CharacterSide.LEFT;
            for (int i = baseCount; i < slotCount; i++)
            {
                CharaFormationModule module = GetCharaFormationModuleInSlot(i);
                module.IsCharaPulling = topLineSuspended && !module.IsCharaHanging;

                if (isOnEdge)
                {
                    module.PullSide = isOnEdge ? CharacterSide.RIGHT : CharacterSide.LEFT;
                }
                else if (isLastPullingOnRight)
                {
                    module.PullSide = lastPullSide;
                }
                isLastPullingOnRight = module.IsCharaPulling;
                lastPullSide = module.PullSide;
                isOnEdge = module.IsCharaHanging;
            }

            if (topLineSuspended)
            {
                for (int i = 0; i < baseCount; i++)
                {
                    CharaFormationModule module = GetCharaFormationModuleInSlot(i);
                    module.IsCharaPulling = false;
                    module.IsCharaHanging = true;
                }
            }

            return topLineSuspended;
        }

        /// <summary>
        /// Finds the first grounded character in [startIndex, endIndex). Each airborne character is
        /// compared with its neighbour on the side of that character, and it hangs when the unit
        /// direction from the neighbour points downward more steeply than hangAngle. For example,
        /// (0.2, -0.98) gives 0.2 &lt; 0.94 with y &lt; 0, so it hangs. Returns whether any
        /// character hangs; with no grounded character, or during a transition, every flag is
        /// cleared and the result is false.
        /// </summary>
        bool CheckLineSuspended(int startIndex , int endIndex)
        {
            int onGroundCharaIndex = -1;
            for (int i = startIndex; i < endIndex; i++)
            {
                Character chara = GetCharacterInSlot(i);
                if (chara.IsOnGround)
                {
                    onGroundCharaIndex = i;
                    break;
                }
            }


            bool isOnEdge = false;
            for (int i = startIndex; i < endIndex; i++)
            {
                Character chara = GetCharacterInSlot(i);
                CharaFormationModule module = GetCharaFormationModuleInSlot(i);
                module.IsCharaHanging = false;

                if (!IsInTransition() && onGroundCharaIndex >= 0 && !chara.IsOnGround)
                {
                    Character relativeCharacter = null;
                    // Characters left of the grounded one look at their right neighbour, and those
                    // to the right look at their left neighbour.
                    if (i < onGroundCharaIndex && i < endIndex - 1)
                    {
                        relativeCharacter = GetCharacterInSlot(i + 1);
                    }
                    else if (i > onGroundCharaIndex && i > startIndex )
                    {
                        relativeCharacter = GetCharacterInSlot(i - 1);
                    }

                    if (relativeCharacter != null)
                    {
                        Vector3 deltaPosition = ( chara.transform.position - relativeCharacter.transform.position).normalized;
                        float absX = Mathf.Abs(deltaPosition.x);
                        float y = deltaPosition.y;
                        if (absX < m_hangAngleCos &&  y < 0.0f)
                        {
                            module.IsCharaHanging = true;
                            isOnEdge = true;
                        }
                    }
                }
            }

            return isOnEdge;
        }

    }
}    
