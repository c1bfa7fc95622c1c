/*
 * A trap that damages whatever touches its trigger, with a cooldown on repeated hits. The first
 * hit uses the technique's own damage and starts the cooldown timer. Hits while the timer runs
 * temporarily swap in minDamageDuringCooldown and maxDamageDuringCooldown, then restore the
 * originals. The originals are captured in Awake and again whenever the technique is replaced.
 */
using UnityEngine;

namespace Storybook
{
    public class HiddenTrap : Trap
    {
        #region Public properties
        [Header("Hidden Trap Param")]
        public float CooldownDamage;
        public float minDamageDuringCooldown;
        public float maxDamageDuringCooldown;
        #endregion

        #region Private properties
        private PausableObject m_pausableObject = new PausableObject();

        /// <summary>
        /// Counts down in FixedUpdate while unpaused; the value -1 set on enable means no cooldown
        /// is running.
        /// </summary>
        private float m_CooldownDamageTimer;
        private float m_originalMinDamage;
        private float m_originalMaxDamage;
        #endregion

        public override void OverwriteAttackTechnique(TrapTechnique newAttackTechnique)
        {
            // The new technique's values are captured before it is assigned, so later restores use
            // its damage rather than the old one's.
            m_originalMinDamage = newAttackTechnique.attackData.DamageMin;
            m_originalMaxDamage = newAttackTechnique.attackData.DamageMax;

            base.OverwriteAttackTechnique(newAttackTechnique);
        }

        protected override void Awake()
        {
            base.Awake();

            m_originalMinDamage = trapAttackTecnique.attackData.DamageMin;
            m_originalMaxDamage = trapAttackTecnique.attackData.DamageMax;
        }

        #region Monbehaviour methods .
        void OnEnable()
        {
            m_CooldownDamageTimer = -1;
            m_pausableObject.SubscribeToGamePauseEvent(null);
        }

        void OnDisable()
        {
            m_pausableObject.UnsubscribeFromGamePauseEvent();
        }
        #endregion

        void FixedUpdate()
        {
            if (m_pausableObject.IsPaused)
            {
                return;
            }

            if (m_CooldownDamageTimer > 0)
            {
                m_CooldownDamageTimer -= Time.fixedDeltaTime;
            }
        }
        #region Trigger Callbacks
        void OnTriggerEnter2D(Collider2D coll)
        {
            if (enabled)
            {
                Damage();
            }
        }

        /// <summary>
        /// Damages on every physics step while overlapping. For example, with CooldownDamage 1,
        /// contact gives full damage and starts 1 s of reduced hits, and the next hit after that
        /// expires is full again.
        /// </summary>
        void OnTriggerStay2D(Collider2D coll)
        {
            if (m_pausableObject.IsPaused)
            {
                return;
            }

            if (enabled)
            {
                Damage();
            }
        }
        #endregion

        #region Protected
        private void Damage()
        {
            // se esce durante attiva del cooldown non viene ricevuto il danno massimo
            if (m_CooldownDamageTimer > 0)
            {
                // A hit during cooldown uses the reduced range but does not restart the timer.
                SetCooldownDamage();
            }

            ApplyDamage();

            // The originals go back right after the hit, so the reduced values never outlive this
            // call.
            SetOriginalDamage();

            if (m_CooldownDamageTimer <= 0)
            {
                m_CooldownDamageTimer = CooldownDamage;
            }
        }

        private void SetOriginalDamage()
        {
            trapAttackTecnique.attackData.DamageMin = m_originalMinDamage;
            trapAttackTecnique.attackData.DamageMax = m_originalMaxDamage;
        }

        private void SetCooldownDamage()
        {
            trapAttackTecnique.attackData.DamageMin = minDamageDuringCooldown;
            trapAttackTecnique.attackData.DamageMax = maxDamageDuringCooldown;
        }
        #endregion
    }
}
