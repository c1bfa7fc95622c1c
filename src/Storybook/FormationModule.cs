/*
 * Abstract state shared by every formation module: links to its formation and brigade, flags for
 * jumps, attacks, hanging, testudo and blocked motion, and queries passed through to the brigade.
 * SetFormation must run first, because every brigade query and subclass cast relies on the
 * references it sets. UpdateModule recomputes the attack and broken flags on each call, and
 * LastFrameUpdate clears the jump triggers. Subclasses provide SetProperFormation and may override
 * FixedUpdateModule.
 */
namespace Storybook
{
    using global::System;
    using global::UnityEngine;

    [Serializable]
		public abstract class FormationModule
		{
        /// <summary>
        /// Not serialized, so it stays null until SetFormation runs.
        /// </summary>
        [NonSerialized]
        protected IFormation m_formation;
        [NonSerialized]
        protected Brigade m_brigade;
        private bool m_isPerformingAttack = false;
        private bool m_jumpTriggered = false;
        private bool m_doubleJumpTriggered = false;
        private bool m_formationBroken = false;
        private bool m_isHanging = false;
        private bool m_testudoActive = false;
        private bool m_testudoTerminated = false;
        private bool m_testudoExiting = false;
        private bool m_testudoTimeUp = false;
        private bool m_motionBlockedBySpecial = false;
        
        protected FormationModule() 
        {
        }
        
        /// <summary>
        /// m_formation is stored before SetProperFormation is called, so an override can read
        /// either the argument or the field; the brigade comes from the formation's manager.
        /// </summary>
        public void SetFormation(IFormation formation)
        {
            m_formation = formation;
            m_brigade = m_formation.GetFormationManager().brigade;
            SetProperFormation(formation);
        }
        
        public bool IsFormationOnGround()
        {
            return m_formation.IsFormationOnGround();
        }
        
        /// <summary>
        /// Jump triggers are set from outside and stay set until the next LastFrameUpdate clears
        /// them.
        /// </summary>
        public bool IsJumpTriggered
        {
            get { return m_jumpTriggered; }
            set { m_jumpTriggered = value; }
        }
        
        public bool IsTestudoActive
        {
            get { return m_testudoActive; }
            set { m_testudoActive = value; }
        }
        
        public bool IsTestudoExiting
        {
            get { return m_testudoExiting; }
            set { m_testudoExiting = value; }
        }
        
        public bool IsTestudoTimeUp
        {
            get { return m_testudoTimeUp; }
            set { m_testudoTimeUp = value; }
        }
        
        public bool IsTestudoTerminated
        {
            get { return m_testudoTerminated; }
            set { m_testudoTerminated = value; }
        }
        
        /// <summary>
        /// While true, FormationManager.FixedUpdate refuses every requested formation switch.
        /// </summary>
        public bool IsMotionBlocked
        {
            get { return m_motionBlockedBySpecial; }
            set { m_motionBlockedBySpecial = value; }
        }

        public bool IsDoubleJumpTriggered
        {
            get { return m_doubleJumpTriggered; }
            set { m_doubleJumpTriggered = value; }
        }
        
        public bool IsPerformingAttack()
        {
            return m_isPerformingAttack;
        }
        
        public bool IsFormationBroken()
        {
            return m_formationBroken;
        }
        
        public IFormation FormationFailed()
        {
            return m_brigade.FormationActivationFailed;
        }
        
        public bool NotEnoughStamina()
        {
            return m_brigade.NotEnoughStamina;
        }
        
        public bool NotEnoughPower()
        {
            return m_brigade.NotEnoughPower;
        }
        
        public bool IsHanging
        {
            get { return m_isHanging; }
        }
        
        public bool IsStunned()
        {
            return m_brigade.IsStunned;
        }
        
        public bool IsPetrified()
        {
            return m_brigade.IsPetrified;
        }

		public bool LastChanceActive()
		{
			return m_brigade.LastChanceActive;
		}
        
        public bool IsHealing()
        {
            return m_brigade.IsHealing;
        }
        
        public bool IsBrigadeVisible()
        {
            return m_brigade.IsBrigadeVisible();
        }

        public virtual void FixedUpdateModule(IFormation formation)
        {
        }

        /// <summary>
        /// The attack flag is true when any character's active attack module has not completed; the
        /// scan stops at the first such character.
        /// </summary>
        public virtual void UpdateModule(IFormation formation)
        {
            m_isPerformingAttack = false;
            // Update attack information
            int characterCount = formation.GetCharacterCount();
            for (int i = 0; i < characterCount; ++i)
            {
                Character character = formation.GetCharacterInSlot(i);
                
                var activeModule = character.attackManager.GetActiveModule();
                if (activeModule != null && !activeModule.AttackCompleted())
                {
                    m_isPerformingAttack = true;
                    break;
                }
            }

            // Mirrors whether the formation reports that its fallback formation failed.
            m_formationBroken = formation.IsFallbackFormationFailed();
        }

        public void LastFrameUpdate()
        {
            m_jumpTriggered = false;
            m_doubleJumpTriggered = false;
        }

        public IFormation Formation
        {
            get { return m_formation; }
        }

        public abstract void SetProperFormation(IFormation formation);

        /// <summary>
        /// Only subclasses change the hanging flag: the ground-scanning modules reset it on each
        /// fixed step, and HangModule sets it in its constructor.
        /// </summary>
        protected void SetFormationHanging(bool hanging)
        {
            m_isHanging = hanging;
        }
    }
}
