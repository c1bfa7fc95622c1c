/*
 * Runs the fail formation, the fallback shape that can always be physically activated and never
 * requests itself. ActivateFormationComplete arms a timer at failMinDuration; UpdateFormation
 * counts it down only outside transitions, and NeedReset turns true when it reaches zero. Each
 * update first runs CheckFormationSuspend, which finds the first grounded character in the
 * configuration's joint order, marks airborne characters whose link toward that anchor rises
 * steeply as hanging, and marks every other character as pulling toward a side.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class FailFormation : FormationWrapper, IFormation
    {
        [Header("Fail")]
        private static string FAIL_FORMATION_NAME = "FailFormation";
        public static ObjectId FAIL_FORMATION_ID = new ObjectId( FAIL_FORMATION_NAME, ObjectId.Usage.Animator );
        [Tooltip("Mininum duratin of the fail formation")]
        public float failMinDuration = 0.3f;
        public float hangAngle = 20f;
        private float m_hangAngleCos;
        private float m_failFormationTimer;

        public FailController failController = new FailController();
        public FailConfiguration failConfiguration = new FailConfiguration();
        public FormationAudioInput failAudioInput = new FormationAudioInput();
        public FormationEffectInput failEffectInput = new FormationEffectInput();
        
        public FailFormation() : base()
        {
            SetFormationName( FAIL_FORMATION_NAME );
            m_formationConfiguration = failConfiguration;
            m_formationController = failController;
            m_formationAudioInput = failAudioInput;
            m_formationEffectInput = failEffectInput;
            // Degrees to radians, then cosine: the default 20 gives about 0.94; it is computed
            // from the field value at construction.
            m_hangAngleCos = Mathf.Cos((hangAngle * 2.0f * Mathf.PI) / 360.0f);
        }
        
        public bool IsActivationRequest()
        {
            return false;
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
            // The timer starts at zero, so before the first activation completes this reports
            // true.
            return m_failFormationTimer <= 0.0f;
        }
        public bool IsInTargetShape()
        {
            return !NeedReset();
        }
        public void UpdateFormation()
        {
            // Hanging and pulling flags are refreshed before the base update runs.
            CheckFormationSuspend();
            base.UpdateFormation();
            if (!m_isInTransition)
            {
                m_failFormationTimer -= Time.deltaTime;
            }
        }

        public void ActivateFormationComplete()
        {
            base.ActivateFormationComplete();
            // Set after the base call; with the default 0.3 the formation holds at least 0.3
            // seconds of non-transition time.
            m_failFormationTimer = failMinDuration;
        }
        
        protected override IFormation GetFormation()
        {
            return this;
        }

        protected override bool CanBePhysicallyActivated()
        {
            return true;
        }

        protected override void AllocateCharaFormationModule(int moduleCount)
        {
            var formationModule = new LineModule();
            formationModule.SetFormation(this);

            m_formationModule = formationModule;
            m_charaFormationModuleList.Clear();
            for (int i = 0; i < moduleCount; ++i)
            {
                var m = new CharaLineModule();
                m.PositionInsideFormation = i;
                m_charaFormationModuleList.Add(m);
            }
        }
        
        private void CheckFormationSuspend()
        {
            //find grounded character
            var jointCount = GetCharacterCount();
            // Stays -1 when nobody is grounded, which disables every hanging check below.
            var groundJointIndex = -1;
            Character groundChara = null;
            for (int i = 0; i < jointCount; ++i)
            {
                var charaSlotIndex = failConfiguration.GetJointOrderCharaIndex(i);
                var chara = GetCharacterInSlot(charaSlotIndex);
                if (chara.IsOnGround)
                {
                    groundJointIndex = i;
                    groundChara = chara;
                    break;
                }
            }
            
            var hangingCharaFound = false;
            var netHorizontalPosition = 0;
            for (int i = 0; i < jointCount; ++i)
            {
                var charaSlotIndex = failConfiguration.GetJointOrderCharaIndex(i);
                var chara = GetCharacterInSlot(charaSlotIndex);
                var module = GetCharaFormationModuleInSlot(charaSlotIndex);
                module.IsCharaHanging = false;
                // Grounded characters and transitions are skipped, so only airborne characters are
                // measured against the anchor.
                if (!IsInTransition() && groundJointIndex >=0 && !chara.IsOnGround)
                {
                    // Running tally over joints checked so far: +1 for each airborne character
                    // left of the anchor, -1 for each to its right; the side factor uses the tally
                    // at this point.
                    netHorizontalPosition = chara.transform.position.x < groundChara.transform.position.x ? 
                        netHorizontalPosition + 1 : netHorizontalPosition - 1;
                    var isOnRight = netHorizontalPosition > 0;
                    var horizontalFactor = !isOnRight ? -1.0f : 1.0f;
                    
                    // Steps one joint toward the anchor; i never equals groundJointIndex here
                    // because that character is on ground.
                    var nextJointIndex = (i >= groundJointIndex) ? i - 1 : i + 1;
                    var nextCharaSlotIndex = failConfiguration.GetJointOrderCharaIndex(nextJointIndex);
                    var nextChara = GetCharacterInSlot(nextCharaSlotIndex);
                    var vector = nextChara.transform.position - chara.transform.position;
                    var horizontalProj = horizontalFactor * vector.normalized.x;
                    var verticalProj = vector.normalized.y;
                    // Hanging means the link rises and lies more than hangAngle from the
                    // horizontal side direction; e.g. straight up gives a projection of 0, below
                    // 0.94, so it hangs.
                    bool isHanging = horizontalProj < m_hangAngleCos && verticalProj > 0.0f;
                    if (isHanging)
                    {
                        module.IsCharaHanging = true;
                        hangingCharaFound = true;
                    }
                }
            }

            for (int i = 0; i < jointCount; ++i)
            {
                var charaSlotIndex = failConfiguration.GetJointOrderCharaIndex(i);
                var module = GetCharaFormationModuleInSlot(charaSlotIndex);
                // Pulling is set only when some character hangs; a tally of zero or less sends the
                // pull LEFT.
                var isPulling = hangingCharaFound && !module.IsCharaHanging;
                module.IsCharaPulling = isPulling; 
                if (isPulling)
                {
                    module.PullSide = netHorizontalPosition <= 0 ? CharacterSide.LEFT : CharacterSide.RIGHT;
                }
            }
        }
    }
}
