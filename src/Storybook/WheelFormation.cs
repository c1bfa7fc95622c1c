/*
 * Implements the wheel formation, which needs exactly eight characters and moves as one
 * Rigidbody2D supplied by wheelConfiguration. Each FixedUpdateFormation runs the base step and
 * then casts rays around the wheel body to find ground normals and surface directions, ceiling
 * contact and wall contact. Those results are written as forced values into every character's
 * CharacterCollisionInfo. Damage is applied to the wheel body with a speed cap and none is passed
 * on to the characters. The integrity check compares the bounding box of the character positions
 * and times how long the shape stays broken.
 */
using UnityEngine;
using System;

namespace Storybook
{
    [Serializable]
    /// <summary>
    /// Implementation of the wheel formation used in the game
    /// 
    /// It is composed by 8 characters
    /// </summary>
    public class WheelFormation : FormationWrapper, IFormation
    {
        [Header("Wheel")]
        static string WHEEL_FORMATION_NAME = "WheelFormation";
        public static ObjectId WHEEL_FORMATION_ID = new ObjectId( WHEEL_FORMATION_NAME , ObjectId.Usage.Animator);

        /// <summary>
        /// Rays reach radius plus this value, for example 1 + 0.3 = 1.3 for a wheel of radius 1.
        /// </summary>
        public float groundCheckerOffset = 0.3f;

        [Tooltip("Multiply the radius to compute the start positions of the ground and wall rays")]
        [Range(0.0f, 1.0f)]
        public float startPositionRadiusMultiplier = 0.9f;

        public float resetAfterTime = 0.3f;

        [Header("Fallback check")]
        [Tooltip("If the diameter change more than this percentage the formation will activate the fallback")]
        [Range(0.0f, 1.0f)]
        public float diameterBrokenPercentage = 0.4f; 

         bool   m_formationBroken = false;
         /// <summary>
         /// Adds up the continuous time the wheel has been broken and is cleared on any intact
         /// check.
         /// </summary>
         float  m_brokenTime = 0.0f ;
         bool   m_isOnCeil;
         bool   m_isOnWallLeft;
         bool   m_isOnWallRight;

        public WheelController  wheelController = new WheelController();
        public WheelConfiguration wheelConfiguration = new WheelConfiguration();
        public WheelAudioInput wheelAudioInput = new WheelAudioInput();
        public WheelEffectInput wheelEffectInput = new WheelEffectInput();

        
         /// <summary>
         /// Starts as true until the first UpdateGroundInfo call.
         /// </summary>
         bool     m_isOnGround = true;
         Vector2  m_leftGroundNormal = default(Vector2);
         Vector2  m_rightGroundNormal = default(Vector2);
         /// <summary>
         /// The directions are only written when ground is found, so they keep their last values
         /// while airborne; the normals fall back to Vector2.up on every update.
         /// </summary>
         Vector2  m_leftGroundDirection = default(Vector2);
         Vector2  m_rightGroundDirection = default(Vector2); 
 
         enum RayCastMode
         {
             GROUND,
             WALL,
             CEIL
         }
 
        
         /// <summary>
         /// Fixed buffer, so the overlap test reports at most four colliders.
         /// </summary>
         Collider2D[]    m_collider2DHitArray = new Collider2D[4];
 

        public WheelFormation()
        {
            SetFormationName(WHEEL_FORMATION_NAME);

            this.m_formationConfiguration = wheelConfiguration;
            this.m_formationController = wheelController;
            this.m_formationAudioInput = wheelAudioInput;
            this.m_formationEffectInput = wheelEffectInput;
        }

        public void ActivateFormationStart(IFormation previousFormation , float time = -1.0f)
        {
            // Clears the timer so breakage from an earlier activation does not force an immediate
            // reset.
            m_brokenTime = 0.0f;
            base.ActivateFormationStart(previousFormation , time);
        }

        public void FixedUpdateFormation()
        {
            // Ground info is refreshed after the base physics step, so the forced collision values
            // describe this step's wheel position.
            base.FixedUpdateFormation();

            UpdateGroundInfo();
        }


        public bool IsActivationRequest()
        {
            return Brigade.BrigadeInputManager.WheelActivation;
        }

        public bool IsFormationOnGround()
        {
            return m_isOnGround;
        }

        public bool IsFormationOnCeil()
        {
            return m_isOnCeil;
        }

        public bool IsOnWallLeft()
        {
            return m_isOnWallLeft;
        }

        public bool IsOnWallRight()
        {
            return m_isOnWallRight;
        }

        public Vector2 LeftGroundDirection { get { return m_leftGroundDirection; } }
        public Vector2 RightGroundDirection { get { return m_rightGroundDirection; } }

        public bool NeedReset()
        {
            return m_brokenTime > resetAfterTime;
        }

        public bool IsInTargetShape()
        {
            return !m_formationBroken;
        }

        /// <summary>
        /// The impulse is added straight to the wheel velocity, capped in magnitude: with a cap of
        /// 10, an impulse of (0, 15) adds (0, 10). Characters always receive zero.
        /// </summary>
        public void ApplyDamageImpulseToFormation(Vector2 damageImpulse, out Vector2 damageImpulseForChara)
        {
            float maxSpeedUnderAttack = GameDB.Instance.gameConstants.maxSpeedUnderAttack;
            if( damageImpulse.magnitude >= maxSpeedUnderAttack)
            {
                wheelConfiguration.GetWheelBody().velocity +=  damageImpulse.normalized * maxSpeedUnderAttack;
            }
            else
            {
                wheelConfiguration.GetWheelBody().velocity += damageImpulse;
            }
            damageImpulseForChara = Vector2.zero;
        }

        /// <summary>
        /// The force is applied as an impulse, and the resulting velocity is then clamped to the
        /// cap, but only when the force is non-zero. Characters always receive zero.
        /// </summary>
        public void ApplyDamageForceToFormation(Vector2 damageForce, out Vector2 damageForceForChara)
        {
            float maxSpeedUnderAttack = GameDB.Instance.gameConstants.maxSpeedUnderAttack;
            Rigidbody2D body = wheelConfiguration.GetWheelBody();
            body.AddForce(damageForce, ForceMode2D.Impulse);

            if(damageForce.SqrMagnitude() > 0.0f)
            {
                Vector2 forceVeclocity = body.velocity;
                if (forceVeclocity.magnitude > maxSpeedUnderAttack)
                {
                    body.velocity = body.velocity.normalized * maxSpeedUnderAttack;
                }
            }
            damageForceForChara = Vector2.zero;
        }


        public bool ApplyRotationBehaviourToNextFormation()
        {
            return true;
        }

        protected override IFormation GetFormation()
        {
            return this;
        }


        /// <summary>
        /// Fails with NOT_AVAILABLE unless exactly eight characters fill the slots, and with
        /// HANGING while the active formation hangs. Otherwise it fails with PHYSICAL when a
        /// blocking collider overlaps the circle the wheel would occupy.
        /// </summary>
        override protected bool CanBePhysicallyActivated()
         {
            if (m_slotList.Count == 8)
            {
                IFormation activeFormation = m_formationManager.GetActiveFormation();
                if (activeFormation != null && activeFormation.GetFormationModule().IsHanging)
                {
                    SetFailedFormationReason(FailedFormationReason.HANGING);
                    return false;
                }

                float angle = GetAvgCharaGroundAngle() * Mathf.Deg2Rad;
                float wheelRadius   = wheelConfiguration.GetRadius();

                Vector3 wheelCenter = GetFormationPosition();

                Vector3 groundMaxCharaCenter = Vector3.zero;
                // Offsets the centre one radius along the ground normal: an angle of 0 gives (0,
                // r), and 90 degrees gives (-r, 0).
                groundMaxCharaCenter.Set(  - wheelRadius * Mathf.Sin(angle) , 
                                                    wheelRadius * Mathf.Cos(angle) , 0.0f);

                wheelCenter += groundMaxCharaCenter;

                // The test circle uses 80% of the wheel radius.
                float radiusMod = wheelRadius * 0.8f;

                int collisionResult = Physics2D.OverlapCircleNonAlloc(wheelCenter, radiusMod , m_collider2DHitArray , m_formationManager.layersMaskFormationChange);

                bool noCollisionFound = !HitBlockingObject(collisionResult, m_collider2DHitArray);

                if (!noCollisionFound)
                {
                    SetFailedFormationReason(FailedFormationReason.PHYSICAL);
                }
                return noCollisionFound;
            }
            else
            {
                SetFailedFormationReason(FailedFormationReason.NOT_AVAILABLE);
                return false;
            }

        }

        /// <summary>
        /// Creates one shared WheelModule plus one CharaWheelModule for each slot, each tagged with
        /// its slot index.
        /// </summary>
        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            WheelModule module = new WheelModule();
            module.SetFormation(this);
            this.m_formationModule = module;

            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; i++)
            {
                CharaWheelModule charaModule = new CharaWheelModule();

                charaModule.PositionInsideFormation = i;

                m_charaFormationModuleList.Add(charaModule);
            }
        }

        /// <summary>
        /// Builds the bounding box of all character positions and compares its sides: width 4 and
        /// height 2 give 0.5, which is at most 0.6, so the wheel is broken and the timer grows.
        /// </summary>
        protected override void RunTimeIntegrityCheck()
        {


            BoxCollider2D box = m_formationConfiguration.FormationTrigger as BoxCollider2D;

            float minX = float.PositiveInfinity;
            float minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity;
            float maxY = float.NegativeInfinity;

            for (int i = 0; i < m_slotList.Count; i++)
            {
                Character chara = m_slotList[i];
                Vector3 position = chara.transform.position;
                minX = Mathf.Min(minX, position.x);
                minY = Mathf.Min(minY, position.y);
                
                maxX = Mathf.Max(maxX, position.x);
                maxY = Mathf.Max(maxY, position.y);   

            }

            float width = maxX - minX;
            float height = maxY - minY;

            float percentage = Mathf.Min(width, height) / Mathf.Max(width, height);
            m_formationBroken = percentage <= 1.0f - diameterBrokenPercentage;

            if (m_formationBroken)
            {
                m_brokenTime += Time.deltaTime;
            }
            else
            {
                m_brokenTime = 0.0f;
            }

        }

        /// <summary>
        /// Casts ground rays down and ceiling rays up from points left and right of the wheel
        /// body's centre, and wall rays sideways from points above and below it. The results are
        /// then pushed into every character.
        /// </summary>
        void UpdateGroundInfo()
        {

            Vector3 center = wheelConfiguration.GetWheelBody().position;

            float radius = wheelConfiguration.GetRadius();

            float groundChecker     = radius + groundCheckerOffset;
            Character genericChara  = m_slotList[0];

   
            // The layers are taken from the first slot's character, so at least one slot must be
            // filled.
            LayerMask terrainLayer  = genericChara.terrainLayer;
            LayerMask wallLayer     = genericChara.wallsLayer;

            Vector3 l_startPosition = center + Vector3.left * radius * startPositionRadiusMultiplier;
            RaycastHit2D  leftGroundInfo = WheelFormationRaycast(l_startPosition, Vector2.down, groundChecker, terrainLayer, RayCastMode.GROUND);


            // A hit only counts as ground when the collider is not a trigger and the normal's y is
            // above 0.5, which means a slope under 60 degrees.
            bool foundLeftGroundInfo = leftGroundInfo.collider != null && !leftGroundInfo.collider.isTrigger && leftGroundInfo.normal.y > 0.5f;

            m_leftGroundNormal = Vector2.up;
            if (foundLeftGroundInfo )
            {
                m_leftGroundNormal = leftGroundInfo.normal;                
                // The normal rotated by -90 degrees gives the surface direction: the normal (0, 1)
                // gives (1, 0).
                m_leftGroundDirection.Set(m_leftGroundNormal.y, -m_leftGroundNormal.x);
            }


            Vector3 r_startPosition = center + Vector3.right * radius * startPositionRadiusMultiplier;
            RaycastHit2D rightGroundInfo = WheelFormationRaycast(r_startPosition, Vector2.down, groundChecker, terrainLayer, RayCastMode.GROUND);
    

            bool foundRightGroundInfo = rightGroundInfo.collider != null && !rightGroundInfo.collider.isTrigger && rightGroundInfo.normal.y > 0.5f;
                       
            
            m_rightGroundNormal = Vector2.up;
            if (foundRightGroundInfo )
            {
                m_rightGroundNormal = rightGroundInfo.normal;                
                m_rightGroundDirection.Set(m_rightGroundNormal.y , -m_rightGroundNormal.x);

                // When only one side hits, its normal and direction are copied to the other side,
                // so both stay consistent.
                if( !foundLeftGroundInfo)
                {
                    m_leftGroundNormal = m_rightGroundNormal;
                    m_leftGroundDirection = m_rightGroundDirection;
                }
            }
            else if( foundLeftGroundInfo)
            {
                m_rightGroundNormal = m_leftGroundNormal;
                m_rightGroundDirection = m_leftGroundDirection;

            }

            m_isOnGround = foundLeftGroundInfo || foundRightGroundInfo;

            l_startPosition = center + Vector3.left * radius * startPositionRadiusMultiplier;
            RaycastHit2D leftCeilInfo = WheelFormationRaycast(l_startPosition, Vector2.up, groundChecker, terrainLayer, RayCastMode.CEIL);

            // A ceiling hit needs a downward-facing normal.
            bool foundLeftCeilInfo = leftCeilInfo.collider != null && !leftCeilInfo.collider.isTrigger && leftCeilInfo.normal.y < 0.0f;
            m_isOnCeil = foundLeftCeilInfo ;

            r_startPosition = center + Vector3.right * radius * startPositionRadiusMultiplier;
            RaycastHit2D rightCeilInfo = WheelFormationRaycast(r_startPosition, Vector2.up, groundChecker, terrainLayer, RayCastMode.CEIL);
            bool foundRightCeilInfo = rightCeilInfo.collider != null && !rightCeilInfo.collider.isTrigger && rightCeilInfo.normal.y < 0.0f;
            m_isOnCeil = foundLeftCeilInfo || foundRightCeilInfo;


            // A ray from the centre catches a ceiling that neither side ray reaches.
            if (!m_isOnCeil)
            {
                RaycastHit2D middleCeilInfo = WheelFormationRaycast(center, Vector2.up, groundChecker, terrainLayer, RayCastMode.CEIL);
                m_isOnCeil = middleCeilInfo.collider != null && !middleCeilInfo.collider.isTrigger && middleCeilInfo.normal.y < 0.0f;
            }

            m_isOnWallRight = false;
            m_isOnWallLeft = false;

            // The wall rays test both the terrain and wall layers.
            LayerMask maskGroundWall = terrainLayer | wallLayer;
            float wallChecker = radius + groundCheckerOffset;   

            Vector3 testPosition = center + Vector3.up * radius * startPositionRadiusMultiplier;
            RaycastHit2D LeftWallInfo = WheelFormationRaycast(testPosition, Vector2.left, wallChecker, maskGroundWall , RayCastMode.WALL);

            // A left wall needs a near-horizontal normal facing right (x > 0.9); the lower origin
            // is only tried when the upper ray fails.
            m_isOnWallLeft = LeftWallInfo.collider != null && !LeftWallInfo.collider.isTrigger && LeftWallInfo.normal.x > 0.9f;

            if( !m_isOnWallLeft)
            {
                testPosition = center + Vector3.down * radius * startPositionRadiusMultiplier;
                LeftWallInfo = WheelFormationRaycast(testPosition, Vector2.left, wallChecker, maskGroundWall , RayCastMode.WALL);

                m_isOnWallLeft = LeftWallInfo.collider != null && !LeftWallInfo.collider.isTrigger && LeftWallInfo.normal.x > 0.9f;
            }

            testPosition = center + Vector3.up * radius * startPositionRadiusMultiplier;
            RaycastHit2D rightWallInfo = WheelFormationRaycast(testPosition, Vector2.right, wallChecker, maskGroundWall, RayCastMode.WALL);

            // A right wall mirrors the left-wall test, with the normal's x below -0.9.
            m_isOnWallRight = rightWallInfo.collider != null && !rightWallInfo.collider.isTrigger && rightWallInfo.normal.x < -0.9f;

            if (!m_isOnWallRight)
            {
                testPosition = center + Vector3.down * radius * startPositionRadiusMultiplier;
                rightWallInfo = WheelFormationRaycast(testPosition, Vector2.right, wallChecker, maskGroundWall, RayCastMode.WALL);

                m_isOnWallRight = rightWallInfo.collider != null && !rightWallInfo.collider.isTrigger && rightWallInfo.normal.x < -0.9f;
            }


            // Every character receives the same forced values, so each one reacts to the wheel's
            // contacts rather than its own.
            for (int i = 0; i < m_slotList.Count; i++)
            {
                CharacterCollisionInfo characterCollisionInfo = m_slotList[i].GetCharacterCollisionInfo();

                characterCollisionInfo.ForceGroundNormalLeft        = m_leftGroundNormal;
                characterCollisionInfo.ForceGroundNormalRight       = m_rightGroundNormal;
                characterCollisionInfo.ForceGroundBinormalLeft      = m_leftGroundDirection;
                characterCollisionInfo.ForceGroundBinormalRight     = m_rightGroundDirection;
                characterCollisionInfo.ForceIsOnCeil                = m_isOnCeil;
                characterCollisionInfo.ForceIsOnGround              = m_isOnGround;
                characterCollisionInfo.ForceIsOnWallLeft            = m_isOnWallLeft;
                characterCollisionInfo.ForceIsOnWallRight           = m_isOnWallRight;
            }


        }
        /// <summary>
        /// A plain Physics2D.Raycast; when nothing is hit the returned hit has a null collider,
        /// which the callers check first.
        /// </summary>
        RaycastHit2D WheelFormationRaycast( Vector2 origin , Vector2 direction , float distance , int layerMask , RayCastMode mode)
        {
            RaycastHit2D hitInfo = Physics2D.Raycast(origin , direction, distance, layerMask);

            return hitInfo;
        }
    }
}           
