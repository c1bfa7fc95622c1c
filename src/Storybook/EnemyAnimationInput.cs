/*
 * Drives an enemy's Animator and visual effects from its Character each LateUpdate: death, hit,
 * parry and attack triggers, ground and speed, stun and freeze bools, and facing. A received
 * attack decides whether a normal or strong hit plays and spawns blood, hit, stun, freeze and tint
 * effects. Later frames fade out or reset those effects as the character's stun, freeze, healing
 * and death flags change. ResetEffects clears every trigger and live effect. It runs on enable,
 * when the animation input is disabled, and from outside resets such as respawns.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class EnemyAnimationInput : AnimationInput
    {
        [Header("Attack Module Manager")]
        public AttackModuleManager attackModuleManager;
        [Header("Animation Hit Options")]
        [Tooltip("If true the impulse will be used to trigger the hit animation")]
        public bool useImpulseForHit = true;
        [Tooltip("If true the damage will be used to trigger the hit animation ")]
        public bool useDamageForHit = false;
        /// <summary>
        /// With the default of -1 the strong-hit tests below never pass, because they also require
        /// the threshold to be above zero.
        /// </summary>
        public float strongHitImpulseThreshold = -1;
        public float strongHitDamageThreshold = -1;
        [Header("Animation parameters")]
        public ObjectId NormalHitParam = new ObjectId("Normal Hit trigger", ObjectId.Usage.Animator);
        public ObjectId StrongHitParam = new ObjectId("Strong Hit trigger", ObjectId.Usage.Animator);
        public ObjectId NormalDeadParam = new ObjectId("Normal Dead trigger", ObjectId.Usage.Animator);
        public ObjectId CriticaDeadParam = new ObjectId("Critical Dead trigger", ObjectId.Usage.Animator);
        [Header("Stun Effect")]
        [Tooltip("Set to true if the animation and stun effect must be disabled")]
        public bool disableStun = false;
        [Tooltip("The list of stun effect that can be spawned on this enemy")]
        public List<ObjectId> stunEffectList;
        public Transform StunDummy;
        public ObjectId stunParam = new ObjectId("stunned", ObjectId.Usage.Animator);
        public Vector2 stunEffectScale = Vector2.one;
        StunEffect mStunEffect = null;
        /// <summary>
        /// Integer ids of the stun effects this enemy accepts, built once from stunEffectList.
        /// DoStartStun ignores stun effect ids that are not in it.
        /// </summary>
        HashSet<int> mStunEffectSet = new HashSet<int>();
        [Header("Freeze Effect")]
        [Tooltip("If false the effect on the enemy will not be applied when freezed")]
        public bool FreezeEffect = true;
        [Tooltip("If false the animation and the effect will not be applied when freezed")]
        public bool FreezeEnabled = true;
        [Tooltip("Id of the effect to spawn during a freeze")]
        public ObjectId freezeEffectId;

        public ObjectId freezeParam = new ObjectId("Freeze bool param", ObjectId.Usage.Animator);
        [Tooltip("Offset for Freeze Effects, relative to the center of the character collider")]
        public Vector2 freezeEffectSpawnOffset = new Vector2(0, 0);
        [Header("Attack Timeout: after an attack this enemy wont update the facing until this time expire. In this way an enemy doesn't follow its velocity after an impulse due to an attack")]
        public float FacingTimeout = 1.0f;

        /// <summary>
        /// Seconds left before facing may update again after a weak hit. It counts down in
        /// LateUpdate and may end slightly below zero.
        /// </summary>
        float mTimeOutOnAttack;

        ScalableEffect mFreezeEffect = null;


        [Header("Blood Effect parameters")]
        public Vector2 BloodDisplacementFromEnemyCenter = new Vector2(0.5f, 0.5f);
        public float MaxBloodAngleVariation = 30.0f;
        public ObjectId BloodEffectId = new ObjectId("BloodEffect", ObjectId.Usage.Animator);

        [Header("The prefab name of critical effect to Spawn")]
        public ObjectId CriticalEffectName = new ObjectId("CriticalEffect", ObjectId.Usage.Animator);

        [Header("HitEffect")]
        [Tooltip("The prefab name of hit effect to Spawn")] 
        public ObjectId HitEffectName = new ObjectId("HitEffect", ObjectId.Usage.Animator);
        [Tooltip("The prefab name of hit2 effect to Spawn")]
        public ObjectId Hit2EffectName = new ObjectId("HitEffect2", ObjectId.Usage.Animator);
        [Tooltip("The prefab name of StrongHit effect to Spawn")]
        public ObjectId StrongHitEffectName = new ObjectId("StrongHitEffect", ObjectId.Usage.Animator);
        [Tooltip("The prefab name of StrongHit2 effect to Spawn")]
        public ObjectId StrongHit2EffectName = new ObjectId("StrongHitEffect2", ObjectId.Usage.Animator);
        [Tooltip("Offset for Hit Effects, relative to enemy position or transformOffset")]
        public Vector3 HitEffectSpawnOffset = new Vector3(0, 0, 0);
        [Tooltip("Use the position of this transform (and the offset) to spawn the hit effect")]
        public Transform HitEffectTransformOffset;

        [Tooltip("The prefab name of ParryHit effect to Spawn")]
        public ObjectId ParryHitEffect = new ObjectId("ParryHitEffect", ObjectId.Usage.Animator);
        [Tooltip("Offset for Parry Hit Effects, relative to enemy position or transformOffset")]
        public Vector3 ParryHitEffectSpawnOffset = new Vector3(0, 0, 0);
        [Tooltip("Use the position of this transform (and the offset) to spawn the parry hit effect")]
        public Transform ParrtyHitEffectTransformOffset;

        [Tooltip("If true the hit effect is displayed even if the damage is zero")]
        public bool hitEffectWhenDamageZero = true;

        [Header("Parry animation")]
        public bool ParryAnimationEnabled;

        [Header("The prefab name of HealiEffect to spawn")]
        public ObjectId healEffectID = new ObjectId("HealEffect", ObjectId.Usage.Animator);
        private GameObject m_healEffectGO = null;
		


        /// <summary>
        /// Lets the animator triggers be cleared only once per death. It is re-armed on every frame
        /// the character is alive.
        /// </summary>
        bool m_resetTriggersAfterDeath = true;

        [Header("Tint Effect parameters")]
        public ObjectId TintId = new ObjectId("PiranhaTintEffect", ObjectId.Usage.Animator);
        TintEffect mTintEffect = null;


        /// <summary>
        /// Duplicate ids in stunEffectList collapse into one entry of the set.
        /// </summary>
        protected override void OnAnimationInputStarted()
        {
            for (int i = 0; i < stunEffectList.Count; ++i)
            {
                mStunEffectSet.Add(stunEffectList[i].Id);
            }
        }

        protected override void OnAnimationInputDisabled()
        {
            ResetEffects();
        }

        void OnEnable()
        {
            ResetEffects();
        }

        private void Start()
        {
            base.Start();
            // Caches the Animator's parameter list so ResetTriggers can find every trigger
            // parameter without asking the Animator again.
            m_animatorParameters = m_animator.parameters;
        }

        void StopHealingEffect(EventParameters arg0)
        {
            StopHealingEffect();
        }

        void LateUpdate()
        {
            // A paused character or an inactive Animator gets no update at all this frame,
            // including the stun and freeze checks at the end.
            if (character.IsPaused || !m_animator.isActiveAndEnabled) { return; }

            // Death bools are written every frame, so reviving the character clears them again.
            // The critical one is skipped when its id is invalid.
            this.m_animator.SetBool(NormalDeadParam.Id, character.IsDead && character.DeathType == DeathType.NORMAL);
            if(!CriticaDeadParam.IsInvalid())
            {
                this.m_animator.SetBool(CriticaDeadParam.Id, character.IsDead && character.DeathType == DeathType.CRITICAL);
            }

            if (!character.IsDead)
            {
                m_resetTriggersAfterDeath = true;
                CheckAttack();

                bool onGround = character.IsOnGround;
                Rigidbody2D rigidBody = character.RigidBody;

                AttackInfo receivedAttack = character.ReceivedAttackInfo;
                if (rigidBody != null)
                {
                    SetOnGround(onGround);
                    SetSpeed(rigidBody.velocity);
					
                    if (receivedAttack.IsValid)
                    {
                        Vector2 impulse = receivedAttack.Impulse;
                        // Only attacks with weak impulse
                        if (impulse.magnitude < strongHitImpulseThreshold && mTimeOutOnAttack <= 0.0f)
                        {
                            mTimeOutOnAttack = FacingTimeout;
                        }
                    }

                    if (mTimeOutOnAttack >= 0.0f)
                    {
                        mTimeOutOnAttack -= Time.deltaTime;
                    }
                    

                    // Facing follows the velocity only when the character is not frozen and the
                    // post-hit timeout has run out, so a knockback impulse does not turn the enemy
                    // around.
                    if (!character.IsFreezed && mTimeOutOnAttack <= 0.0f )
                    {
                        UpdateFacing(rigidBody);
                    }
					
					
                }

                if (receivedAttack.IsValid)
                {
                    bool hit = true;

                    AttackModuleManager attackManager = character.attackManager;
                    // If the character is performing another attack the hit can be ignored if the attack says so
                    if (attackManager.IsPerformingAttack())
                    {
                        if (receivedAttack.CanInterrrupt )
                        {
                            hit = true;

                        }
                        else
                        {
                            hit = false;
                        }
                    }

                    // A blocked attack fires the trigger named by BlockedBy and suppresses the hit
                    // animation, but only when parry animation is enabled.
                    if (ParryAnimationEnabled && !receivedAttack.BlockedBy.IsInvalid())
                    {
                        hit = false;
                        m_animator.SetTrigger(receivedAttack.BlockedBy.Id);
                    }

                    bool strongHit = false;
                    bool normalHit = false;

                    if (hit)
                    {
                        Vector3 impulse = receivedAttack.Impulse;
                        float impulseMagnitude = impulse.magnitude;
                        float damage = receivedAttack.Damage;


                        // Example, impulse mode on and threshold 5: magnitude 6 is a strong hit,
                        // magnitude 3 is a normal hit, and magnitude 0 with damage mode off fires
                        // no hit trigger. Strong takes precedence over normal.
                        strongHit = 
                                    (useImpulseForHit && strongHitImpulseThreshold > 0 && impulseMagnitude >= strongHitImpulseThreshold) ||
                                    (useDamageForHit && strongHitDamageThreshold > 0 && damage >= strongHitDamageThreshold);
                        normalHit = (useImpulseForHit && impulseMagnitude > 0) || (useDamageForHit && damage > 0);

                        if (strongHit)
                        {
                            m_animator.SetTrigger(StrongHitParam.Id);
                        }
                        else if(normalHit)
                        {
                            m_animator.SetTrigger(NormalHitParam.Id);
                        }
                    }

                    // Blood needs positive damage, while the hit effect can also play at zero
                    // damage when hitEffectWhenDamageZero is set. In that case DoHitEffect picks
                    // the parry effect.
                    if(receivedAttack.Damage > 0)
                    {
                        SpawnBloodEffect(receivedAttack);
                    }

                    if (hitEffectWhenDamageZero || receivedAttack.Damage > 0)
                    {
                        DoHitEffect(receivedAttack, strongHit);
                    }

                    DoStartStun(receivedAttack);

                    DoStartFreeze(receivedAttack);
                }

                // Healing effect state is only updated while alive. The death branch removes it
                // instead.
                CheckHealEffect();
            }
            else
            {
                // Clears every animator trigger on the first dead frame, so queued hit or attack
                // triggers cannot play over the death animation.
                if (m_resetTriggersAfterDeath)
                {
                    this.ResetTriggers();
                    m_resetTriggersAfterDeath = false;
                }

                StopTint();
                StopHealingEffect();
            }

            // These run whether the character is alive or dead, so effects are faded or reset
            // after death too.
            CheckDisableStun();
            CheckDisableFreeze();

            if (FreezeEnabled)
            {
                this.m_animator.SetBool(freezeParam.Id, character.IsFreezed);
            }

        }
        /// <summary>
        /// Keeps at most one heal effect: it is spawned the first frame IsHealing is true and
        /// deactivated and dropped the first frame it is false.
        /// </summary>
        private void CheckHealEffect()
        {
            if (character.IsHealing && this.m_healEffectGO == null)
            {
                this.m_healEffectGO = EffectSystem.Instance.SpawnScalableEffect(healEffectID, this.character.gameObject);
            }
            if(!character.IsHealing && this.m_healEffectGO != null)
            {
                this.m_healEffectGO.SetActive(false);
                this.m_healEffectGO = null;
            }
        }

        private void StopHealingEffect()
        {
            if (this.m_healEffectGO != null)
            {
                this.m_healEffectGO.SetActive(false);
                this.m_healEffectGO = null;
            }
        }

        /// <summary>
        /// Fires the active attack module's animation trigger when its attack has started and the
        /// technique asks for an animation on attack.
        /// </summary>
        protected virtual void CheckAttack()
        {
            if (attackModuleManager != null)
            {
                AttackModule module = attackModuleManager.GetActiveModule();
                if (module != null && module.AttackStarted)
                {
                    AttackTecnique attack = module.LastAttackTecnique;
                    if (attack.StartAnimationOnAttack == true && !attack.animationTrigger.IsInvalid())
                    {
                        m_animator.SetTrigger(attack.animationTrigger.Id);
                    }
                }
            }
        }

        #region HitEffect
        private void DoHitEffect(AttackInfo attackInfo, bool playStrongHit)
        {
            //non ci sono weapons per le bombe e proiettili, quindi segnamo un effetto, quando vengono colpiti
            AttackType aType = attackInfo.AttackType;

            // The listed enemy bomb and bullet types always show the critical effect at the hit
            // position plus offset, whatever the damage.
            if (aType == AttackType.ENEMY_BOMB || aType == AttackType.ENEMY_BULLET || aType == AttackType.ENEMY_BULLET_BELT || aType == AttackType.ENEMY_BOMB_BELT)
            {
                Vector3 HitEffectPos = (HitEffectTransformOffset) ? HitEffectTransformOffset.position : this.character.transform.position;
                EffectSystem.Instance.SpawnGfxEffect(CriticalEffectName, HitEffectPos + HitEffectSpawnOffset);
            }
            else
            {
                ObjectId prefabName = null;
                Vector3 hitEffectPosition = Vector3.zero;

                // Other types choose by damage: zero or less uses the parry effect and its own
                // transform and offset, otherwise one of two strong or two normal prefabs is
                // picked with roughly even odds.
                if (attackInfo.Damage <= 0)
                {
                    prefabName = ParryHitEffect;
                    hitEffectPosition = ParrtyHitEffectTransformOffset ? ParrtyHitEffectTransformOffset.position : this.character.transform.position;
                    hitEffectPosition += ParryHitEffectSpawnOffset;
                }
                else if (playStrongHit)
                {
                    prefabName = Random.value > 0.5f ? StrongHitEffectName : StrongHit2EffectName;
                    hitEffectPosition = HitEffectTransformOffset ? HitEffectTransformOffset.position : this.character.transform.position;
                    hitEffectPosition += HitEffectSpawnOffset;
                }
                else
                {
                    prefabName = Random.value > 0.5f ? HitEffectName : Hit2EffectName;
                    hitEffectPosition = HitEffectTransformOffset ? HitEffectTransformOffset.position : this.character.transform.position;
                    hitEffectPosition += HitEffectSpawnOffset;
                }


                if (!prefabName.IsInvalid())
                {
                    EffectSystem.Instance.SpawnGfxEffect(prefabName, hitEffectPosition);
                }
            }

            //TINT: se colpito da proiettile, lancio effetto tint
            if ((aType == AttackType.ENEMY_BULLET || aType == AttackType.ENEMY_BULLET_BELT) && this.character.gameObject.GetComponentInChildren<ElevatorCannonComponent>() != null)
            {
                var tintEffect = EffectSystem.Instance.SpawnTintEffect(TintId, this.character.Animator.GetComponent<MaterialProperties>());
                mTintEffect = tintEffect.GetComponent<TintEffect>();
            }
        }
        #endregion

        private void DoStartStun(AttackInfo attackInfo)
        {
            // Stun visuals start only while the character is already flagged as stunned and stun
            // is not disabled.
            if (!disableStun && character.IsStunned)
            {
                var stunEffectId = attackInfo.StunInfo.stunEffectId;
                if (mStunEffectSet.Contains(stunEffectId.Id))
                {
                    // A finished stun effect is reset and replaced, a missing one is spawned, and
                    // one still playing is kept, so repeated hits do not stack effects.
                    if (mStunEffect != null && mStunEffect.IsFinished())
                    {
                        mStunEffect.Reset();
                        mStunEffect = EffectSystem.Instance.SpawnStunEffect(stunEffectId,this.StunDummy);
                        mStunEffect.gameObject.transform.localScale = stunEffectScale;
                    }
                    else if (mStunEffect == null)
                    {
                        mStunEffect = EffectSystem.Instance.SpawnStunEffect(stunEffectId, this.StunDummy);
                        mStunEffect.gameObject.transform.localScale = stunEffectScale;
                    }
                     
                    m_animator.SetBool(stunParam.Id, true);
                }
            }
        }

        /// <summary>
        /// Awakening starts a single fade-out. Once the character is neither stunned nor awakening,
        /// or is dead, an unfinished effect is reset. The stun bool is cleared whenever the
        /// character is not stunned, even when stun is disabled.
        /// </summary>
        private void CheckDisableStun()
        {
            if (!disableStun)
            {
                if (character.IsAwakeningFromStun && mStunEffect != null && !mStunEffect.FadeOutStarted() && ! character.IsDead)
                {
                    mStunEffect.FadeOut();
                }

                if (((!character.IsAwakeningFromStun && !character.IsStunned) || character.IsDead) && mStunEffect != null)
                {
                    if (!mStunEffect.IsFinished())
                    {
                        mStunEffect.Reset();
                    }
                }
            }

            if (!stunParam.IsInvalid() && !character.IsStunned && m_animator != null)
            {
                m_animator.SetBool(stunParam.Id, false);
            }
        }

        /// <summary>
        /// A new freeze effect is spawned only when none is playing, so a frozen enemy hit again
        /// keeps the same effect.
        /// </summary>
        private void DoStartFreeze(AttackInfo attackInfo)
        { 
            if (FreezeEnabled && FreezeEffect)
            {
                if (character.IsFreezed)
                {
                    if (mFreezeEffect == null || !mFreezeEffect.IsPlaying)
                    {
                        var freezeEffectGO = EffectSystem.Instance.SpawnScalableEffect(freezeEffectId, this.character.gameObject, freezeEffectSpawnOffset);
                        mFreezeEffect = freezeEffectGO.GetComponent<ScalableEffect>();
                    }
                }
            }
        }

        /// <summary>
        /// Awakening from freeze fades the effect out once, and death resets a still-playing effect
        /// at once.
        /// </summary>
        private void CheckDisableFreeze()
        {
            if (FreezeEnabled)
            {
                if (character.IsAwakeningFromFreeze && mFreezeEffect != null && !mFreezeEffect.FadeOutStarted && !character.IsDead)
                {
                    mFreezeEffect.FadeOut();
                }

                if (character.IsDead && mFreezeEffect != null && mFreezeEffect.IsPlaying)
                {
                    mFreezeEffect.Reset();
                }
            }
        }

        protected override void OnAnimationInputEnabled()
        {
            base.OnAnimationInputEnabled();
            // Rebinding the character's Animator when input is re-enabled starts it again from its
            // default state.
            character.Animator.Rebind();
        }


        public void StopTint()
        {
            if (mTintEffect != null && !mTintEffect.IsInterrupted())
            {
                mTintEffect.StopAndClear();
            }
        }

        private void ResetStun()
        {
            if (mStunEffect != null)
            {
                mStunEffect.Reset();
            }
        }

        private void ResetFreeze()
        {
            if (FreezeEnabled && mFreezeEffect != null)
            {
                mFreezeEffect.Reset();
            }
        }

        private AnimatorControllerParameter[] m_animatorParameters;

        /// <summary>
        /// Uses the parameter list cached in Start and skips the work while the Animator is missing
        /// or not yet initialized.
        /// </summary>
        private void ResetTriggers()
        {
            if (m_animator != null && m_animator.isInitialized)
            {
                for (int i = 0; i < m_animatorParameters.Length; ++i)
                {
                    AnimatorControllerParameter animatorParameter = m_animatorParameters[i];
                    if (animatorParameter.type == AnimatorControllerParameterType.Trigger)
                    {
                        m_animator.ResetTrigger(animatorParameter.nameHash);
                    }
                }
            }
        }

        /// <summary>
        /// Clears triggers and tears down stun, freeze, tint and heal effects in one call, for
        /// enable, disable and external resets.
        /// </summary>
        public void ResetEffects()
        {
            ResetTriggers();
            ResetStun();
            ResetFreeze();
            StopTint();
            this.StopHealingEffect();
        }

        #region Blood Effect

        private void SpawnBloodEffect(AttackInfo receivedAttack)
        {
            // Facing left is passed on so the blood particles can be mirrored. Example: an impulse
            // of (3, 1) sends blood toward (-3, -1).
            bool facingLeft = this.character.GetCharacterSide == CharacterSide.LEFT;
            //La direzione della particella è opposta a quella dell'impulso dell'attacco
            Vector2 attackImpulse = -1 * receivedAttack.Impulse;
            EffectSystem.Instance.SpawnBloodParticles(BloodEffectId, attackImpulse, MaxBloodAngleVariation, this.transform, BloodDisplacementFromEnemyCenter, facingLeft);
        }


        #endregion
    }
}
