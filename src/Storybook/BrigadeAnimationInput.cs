/*
 * Drives a character's Animator parameters, tint effects and facing from its formation modules,
 * attack manager and the respawn system, and offers protected Check* helpers that the formation
 * subclasses call from their own LateUpdate. When enabled, it clears every formation bool
 * registered by any started instance, raises its own, and subscribes to the end of respawn; when
 * disabled, it unsubscribes. Tint effects spawned by the checks are kept so that OnRespawnEnd can
 * stop them and reset their material targets. Facing is set by the sign of localScale.x, and each
 * facing change reapplies ConfigureRenderingOrder, which sets depth from the character's slot in
 * the formation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Storybook
{
    [System.Serializable]
    public class BrigadeAnimationInput : AnimationInput
    {
        #region Variables
        [Space]
        public float characterZOffset = 0;

        /// <summary>
        /// Set from outside through the properties below; most Check helpers and
        /// ConfigureRenderingOrder use these without a null check, so they must be assigned before
        /// a subclass's LateUpdate runs.
        /// </summary>
        protected FormationModule m_formationModule = null;
        protected CharaFormationModule m_charaFormationModule = null;
        /// <summary>
        /// Taken from character.attackManager in OnSetCharacter; CheckAttack skips when it is null.
        /// </summary>
        protected AttackModuleManager m_attackModuleManager;
        /// <summary>
        /// Holds the TintEffect from the most recent spawn of each kind; a new spawn overwrites the
        /// reference, so OnRespawnEnd only clears the latest one.
        /// </summary>
        TintEffect mHitEffect = null;
        TintEffect mFormationEffect = null;
        TintEffect mStaminaEffect = null;
        TintEffect mPowerEffect = null;
        /// <summary>
        /// Non-null while a heal effect is shown; CheckIsHealing treats null as "not spawned".
        /// </summary>
        GameObject m_healEffectGO = null;
        /// <summary>
        /// Set in OnSetCharacter so that the next UpdateFacing applies a facing even when
        /// horizontal input is below the threshold.
        /// </summary>
        bool m_forceUpdateFacing = false;

        [HeaderAttribute("Brigade parameters")]
        public ObjectId hitParam = new ObjectId("Hit trigger", ObjectId.Usage.Animator);
        public ObjectId deadParam = new ObjectId("Dead trigger", ObjectId.Usage.Animator);
        public ObjectId formationBoolParam = new ObjectId("Formation bool", ObjectId.Usage.Animator);
        public ObjectId allowFormationChangeParam = new ObjectId("Formation changed bool", ObjectId.Usage.Animator);
        public ObjectId panicParam = new ObjectId("Panic bool", ObjectId.Usage.Animator);
        public ObjectId respawnParam = new ObjectId("Respawn trigger", ObjectId.Usage.Animator);
        public ObjectId doubleJumpParam = new ObjectId("Double jump", ObjectId.Usage.Animator);
        public ObjectId mermanSongParam = new ObjectId("Merman song trigger", ObjectId.Usage.Animator);
        public ObjectId bersekerParam = new ObjectId("Berseker trigger", ObjectId.Usage.Animator);
        /// <summary>
        /// Absolute horizontal input must exceed this for UpdateFacing to change facing; with 0.1,
        /// an input of 0.05 is ignored and -0.2 turns the character left.
        /// </summary>
        public float ChangeFacingInputThreshold = 0.1f;

        [HeaderAttribute("Tint effects")]
        public ObjectId hitEffect = new ObjectId("Hit Effect", ObjectId.Usage.Animator);
        public ObjectId staminaEffect = new ObjectId("Stamina Effect", ObjectId.Usage.Animator);
        public ObjectId powerEffect = new ObjectId("Power Effect", ObjectId.Usage.Animator);
        public ObjectId formationEffect = new ObjectId("Formation Effect", ObjectId.Usage.Animator);
        public ObjectId postTeleportEffectId = new ObjectId("Post-Teleport effect Id", ObjectId.Usage.Animator);

        [HeaderAttribute("Heal Effect")]
        public ObjectId healEffectID = new ObjectId("HealEffect", ObjectId.Usage.Animator);

        [HeaderAttribute("Berserker Effect")]
        public float warnBerserkerAnimationSpeed = 2f;

        /// <summary>
        /// Shared by all instances of every subclass; each started input adds its
        /// formationBoolParam, so enabling any input clears the formation bools of every formation
        /// type started so far on its own animator.
        /// </summary>
        private static HashSet<ObjectId> s_formationBoolParamSet = new HashSet<ObjectId>();

        /// <summary>
        /// Reused across berserker activations and re-initialised with the character each time the
        /// effect starts.
        /// </summary>
        private CharacterEffectUpdater m_berserkerEffectUpdater = new CharacterEffectUpdater();
        /// <summary>
        /// Last speed applied to the berserker effect; it is reset to 1 on each start so that the
        /// warning speed is applied once per activation.
        /// </summary>
        private float m_berserkerAnimationSpeed = 1f;

        /// <summary>
        /// Created once and kept so the same listener instance is passed to both subscribe and
        /// unsubscribe.
        /// </summary>
        private ListenerMethod<RespawnType> m_onRespawnEndMethod;
        #endregion

        #region Methods
        public CharaFormationModule CharaFormationModule
        {
            get { return m_charaFormationModule; }
            set { m_charaFormationModule = value; }
        }
        public FormationModule FormationModule
        {
            get { return m_formationModule; }
            set { m_formationModule = value; }
        }

        protected override void OnAnimationInputStarted()
        {
            base.OnAnimationInputStarted();
            s_formationBoolParamSet.Add(formationBoolParam);
        }

        protected override void OnAnimationInputEnabled()
        {
            base.OnAnimationInputEnabled();

            if (m_animator != null)
            {
                // Clearing must come before raising this input's own bool; its param is in the
                // shared set, so clearing afterwards would switch it off again.
                DisableAllFormationParameters();
                m_animator.SetBool(formationBoolParam.Id, true);
                m_animator.SetBool(allowFormationChangeParam.Id, true);
            }

            MainRespawnSystem respawnSystem = MainRespawnSystem.Instance;
            // Lazily creating the cached delegate lets OnAnimationInputDisabled remove exactly
            // this listener.
            if (m_onRespawnEndMethod == null) { m_onRespawnEndMethod = new ListenerMethod<RespawnType>(OnRespawnEnd); }
            respawnSystem.SubscribeToEndRespawn(m_onRespawnEndMethod);
        }

        protected override void OnAnimationInputDisabled()
        {
            MainRespawnSystem respawnSystem = MainRespawnSystem.Instance;
            if (respawnSystem != null) respawnSystem.UnsubscribeToEndRespawn(m_onRespawnEndMethod);
        }

        /// <summary>
        /// On a QUICK respawn it fires the respawn trigger, clears all formation bools and blocks
        /// formation changes. For any respawn type it stops the stored tint effects, resets the
        /// berserker effect and faces right. The heal effect is hidden only on a DEATH respawn.
        /// </summary>
        void OnRespawnEnd(RespawnType type)
        {
            if (type == RespawnType.QUICK)
            {
                m_animator.SetTrigger(respawnParam.Id);
                DisableAllFormationParameters();
                m_animator.SetBool(allowFormationChangeParam.Id, false);
            }

            // Each tint effect is stopped, then its target is reset against this input's material
            // properties.
            if (mHitEffect != null) { mHitEffect.StopAndClear(); mHitEffect.ResetTarget(m_materialProperties); }
            if (mFormationEffect != null) { mFormationEffect.StopAndClear(); mFormationEffect.ResetTarget(m_materialProperties); }
            if (mStaminaEffect != null) { mStaminaEffect.StopAndClear(); mStaminaEffect.ResetTarget(m_materialProperties); }
            if (mPowerEffect != null) { mPowerEffect.StopAndClear(); mPowerEffect.ResetTarget(m_materialProperties); }
            if ((m_healEffectGO != null) && (type == RespawnType.DEATH)) { m_healEffectGO.SetActive(false); m_healEffectGO = null; }
            if (character.bersekerEffectReference != null) { character.bersekerEffectReference.Reset(); }

            ForceFacing(CharacterSide.RIGHT);
        }

        /// <summary>
        /// Depth grows with slot index: with characterZOffset 0.1, the character in slot 2 gets z =
        /// 0.2 and slot 0 gets z = 0.
        /// </summary>
        protected override void ConfigureRenderingOrder()
        {
            if (character != null)
            {
                Vector3 pos = character.transform.localPosition;
                pos.z = (m_charaFormationModule.PositionInsideFormation * characterZOffset);
                character.transform.localPosition = pos;
            }
        }

        private void DisableAllFormationParameters()
        {
            foreach (ObjectId param in s_formationBoolParamSet)
            {
                m_animator.SetBool(param.Id, false);
            }
        }

        /// <summary>
        /// Fires the last technique's animation trigger while the active attack module reports
        /// AttackStarted and the technique asks to animate on attack.
        /// </summary>
        protected virtual void CheckAttack()
        {
            if (m_attackModuleManager != null)
            {
                AttackModule activeAttackModule = m_attackModuleManager.GetActiveModule();

                if (activeAttackModule != null && activeAttackModule.AttackStarted)
                {
                    AttackTecnique lastTechnique = activeAttackModule.LastAttackTecnique;
                    if (lastTechnique.StartAnimationOnAttack)
                    {
                        m_animator.SetTrigger(lastTechnique.animationTrigger.Id);
                    }
                }
            }
        }

        protected override void OnSetCharacter()
        {
            base.OnSetCharacter();

            m_forceUpdateFacing = true;
            m_attackModuleManager = character.attackManager;
        }

        /// <summary>
        /// A valid received attack fires the hit trigger and spawns a hit tint; if the spawn
        /// returns null, the stored reference becomes null.
        /// </summary>
        protected void CheckAttackReceived()
        {
            AttackInfo currAttInfo = character.ReceivedAttackInfo;
            if (currAttInfo.IsValid)
            {
                m_animator.SetTrigger(hitParam.Id);
                GameObject fxGO = EffectSystem.Instance.SpawnTintEffect(hitEffect, m_materialProperties);
                mHitEffect = fxGO == null ? null : fxGO.GetComponent<TintEffect>();
            }
        }

        /// <summary>
        /// Writes the dead bool and the panic float (1 or 0) every call; once dead, it forces the
        /// grounded state and stops a playing berserker effect.
        /// </summary>
        protected void CheckDead()
        {
            m_animator.SetBool(deadParam.Id, character.IsDead);
            m_animator.SetFloat(panicParam.Id, character.IsPanic ? 1 : 0);

            if (character.IsDead)
            {
                SetOnGround(true);

                if (character.bersekerEffectReference.IsPlaying)
                {
                    character.bersekerEffectReference.StopAnimation();
                }
            }
        }

        protected void CheckDoubleJump()
        {
            if (m_formationModule.IsDoubleJumpTriggered)
            {
                m_animator.SetTrigger(doubleJumpParam.Id);
            }
        }

        protected void CheckMermanSong()
        {
            if (m_charaFormationModule.IsStartMermanSong)
            {
                m_animator.SetTrigger(mermanSongParam.Id);
            }
        }

        protected void CheckBerseker()
        {
            if (m_charaFormationModule.IsStartBerseker)
            {
                m_animator.SetTrigger(bersekerParam.Id);
            }
        }

        /// <summary>
        /// Direction comes from PullSide, not input: RIGHT gives -1 and any other side gives 1,
        /// multiplied by leftScaleMultiplier. For example, scale.x 1.5 with PullSide RIGHT gives
        /// -1.5, or +1.5 when the multiplier is -1. Abs keeps the magnitude.
        /// </summary>
        protected virtual void UpdateFacingPull(Rigidbody2D charaRigidBody, float leftScaleMultiplier = 1)
        {
            Vector3 newScale = character.transform.localScale;
            var directionMultiplier = (m_charaFormationModule.PullSide == CharacterSide.RIGHT) ? -1 : 1;
            newScale.x = Mathf.Abs(newScale.x) * (directionMultiplier * leftScaleMultiplier);
            character.transform.localScale = newScale;
            ConfigureRenderingOrder();
        }

        /// <summary>
        /// Spawns the heal effect once when healing starts and hides and drops it when healing
        /// stops; the null-ness of m_healEffectGO prevents repeated spawns.
        /// </summary>
        protected void CheckIsHealing()
        {
            if (m_formationModule.IsHealing() && m_healEffectGO == null)
            {
                m_healEffectGO = EffectSystem.Instance.SpawnScalableEffect(healEffectID, character.gameObject, Vector2.zero);
            }

            if (!m_formationModule.IsHealing() && m_healEffectGO != null)
            {
                m_healEffectGO.SetActive(false);
                m_healEffectGO = null;
            }
        }

        /// <summary>
        /// Only HANGING and PHYSICAL failure reasons produce the formation tint; other reasons show
        /// nothing.
        /// </summary>
        protected void CheckActivationFormationFail()
        {
            IFormation formation = m_formationModule.FormationFailed();
            if (formation != null)
            {
                FailedFormationReason failedFormationReason = formation.GetFailedFormationReason();
                if (failedFormationReason == FailedFormationReason.HANGING || failedFormationReason == FailedFormationReason.PHYSICAL)
                {
                    GameObject fxGO = EffectSystem.Instance.SpawnTintEffect(formationEffect, m_materialProperties);
                    mFormationEffect = fxGO == null ? null : fxGO.GetComponent<TintEffect>();
                }
            }
        }

        protected void CheckStamina()
        {
            if (m_formationModule.NotEnoughStamina())
            {
                GameObject fxGO = EffectSystem.Instance.SpawnTintEffect(staminaEffect, m_materialProperties);
                mStaminaEffect = fxGO == null ? null : fxGO.GetComponent<TintEffect>();
            }
        }

        protected void CheckPower()
        {
            if (m_formationModule.NotEnoughPower())
            {
                GameObject fxGO = EffectSystem.Instance.SpawnTintEffect(powerEffect, m_materialProperties);
                mPowerEffect = fxGO == null ? null : fxGO.GetComponent<TintEffect>();
            }
        }

        /// <summary>
        /// Runs the tint-related checks in a fixed order, and CheckBersekerEffect also starts,
        /// speeds up or stops the berserker effect.
        /// </summary>
        protected void CheckTintEffects()
        {
            CheckActivationFormationFail();
            CheckStamina();
            CheckPower();
            CheckBersekerEffect();
            CheckMermanSongEffect();
        }

        /// <summary>
        /// Mathf.Sign returns 1 for zero, so a forced update with no input faces right; input -0.5
        /// exceeds the 0.1 threshold and makes scale.x negative.
        /// </summary>
        protected override void UpdateFacing(Rigidbody2D charaRigidBody)
        {
            if (m_forceUpdateFacing || Mathf.Abs(Brigade.BrigadeInputManager.Horizontal) > ChangeFacingInputThreshold)
            {
                m_forceUpdateFacing = false;

                Vector3 newScale = character.transform.localScale;
                float directionMultiplier = Mathf.Sign(Brigade.BrigadeInputManager.Horizontal);
                newScale.x = Mathf.Abs(newScale.x) * directionMultiplier;
                character.transform.localScale = newScale;
                ConfigureRenderingOrder();
            }
        }

        /// <summary>
        /// Starts the berserker effect at speed 1 when berserk begins, switches it once to the
        /// warning speed while the brigade's berserk is ending, and stops it when berserk ends. The
        /// Approximately guard keeps SetSpeed from being called again every frame.
        /// </summary>
        protected void CheckBersekerEffect()
        {
            OLOGfxEffect bersekerEffect = character.bersekerEffectReference;

            if (character.IsBerseker && !bersekerEffect.IsPlaying)
            {
                m_berserkerAnimationSpeed = 1f;
                m_berserkerEffectUpdater.Init(character);
                bersekerEffect.SetEffectUpdater(m_berserkerEffectUpdater);
                bersekerEffect.StartAnimation(0.0f);
            }

            if (character.BelongingBrigade.IsBersekerEnding && !Mathf.Approximately(m_berserkerAnimationSpeed, warnBerserkerAnimationSpeed))
            {
                m_berserkerAnimationSpeed = warnBerserkerAnimationSpeed;
                bersekerEffect.SetSpeed(warnBerserkerAnimationSpeed);
            }

            if (!character.IsBerseker && bersekerEffect.IsPlaying)
            {
                bersekerEffect.StopAnimation();
            }
        }

        protected void CheckMermanSongEffect()
        {
            // The particle is played on every call in which the start flag is set and a particle
            // reference exists.
            if (m_charaFormationModule.IsStartMermanSong && character.mermanSongParticleReference != null)
            {
                character.mermanSongParticleReference.Play();
            }
        }

        /// <summary>
        /// Teleport listener for subclasses; only the POST_TELEPORT state spawns a tint, and since
        /// the result is not stored, OnRespawnEnd does not clear it.
        /// </summary>
        protected void TeleportEvent(TeleportLogic.TeleportState teleportState)
        {
            if (teleportState != TeleportLogic.TeleportState.POST_TELEPORT) { return; }

            EffectSystem.Instance.SpawnTintEffect(postTeleportEffectId, m_materialProperties);
        }
        #endregion
    }
}
