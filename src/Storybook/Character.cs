/*
 * Represents a fighting character in the scene. It holds the character's physics body, animator,
 * combat modules and status flags (dead, stunned, frozen, invulnerable and others), and it
 * announces changes through its damage, death, stun, freeze and parry events. Hits enter through
 * ReceiveAttack, which filters immune attacks, caches the attack, lets the parry module block it,
 * applies the impulse and raises the damage event; SetStunned and SetFreezed later read their
 * durations from that cached attack. Characters belonging to a Brigade store attack velocity and
 * force in caches instead of moving at once. OnEnable and OnDisable add and remove the character
 * from the shared enemy target set, the last-update observer and pause handling.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace Storybook
{
	public class Character : SpawnableWrapper, IHittable, ILastUpdateListener, IPausable
	{
		[Header("General")]
		public ObjectId characterId = new ObjectId("Character Id",ObjectId.Usage.Animator);
		[BitMask(typeof(BitMask), typeof(StunLayerAssociation))]
		[Header("Stun category")]
		public BitMask StunMask;
		[BitMask(typeof(BitMask), typeof(FreezeLayerAssociation))]
		[Header("Freeze category")]
		public BitMask FreezeMask;
		public Rigidbody2D charaRigidBody;
		public Animator animator;
		[Header("Group management")]
		public CharacterGroup characterGroup;
		[Tooltip("If true, this character can be attacked by an enemy")]
		public bool addToEnemyTargetSet = true;
		[BitMask(typeof(BitMask), typeof(ParryLayerAssociation))]
		[Tooltip("Use the parry layer to list the attacks that won't produce any effect on this enemy")]
		public BitMask immuneAttackMask;
		[Header("Terrain and Walls")]
		public LayerMask terrainLayer;
		public LayerMask wallsLayer;
		public float groundCheckerRadius;
		[Header("Parry")]
		public ParryModule parryModule = new ParryModule();
		[Header("Attack")]
		public AttackModuleManager attackManager;
		[Tooltip("Max number of active timed attack technique that this character can handle. If this character reveive a greater number of timed attack that remain active an error will be notified")]
		public int timedAttackTechniqueCount = 10;
		[Header("Speaker Component")]
		public EntitySpeaker entitySpeaker;
		[Tooltip("Uppercut attack's impulse will be multiply, component wise, with this vector")]
		public Vector2 uppercutImpulseScale = new Vector2(1.0f, 1.0f);
		[Header("Attack received")]
		[Tooltip("Received attack impulse effect will not consider the mass of this chara")]
		public bool ignoreMassOnAttackImpulse;

		[Header("Healing")]
		[Tooltip("Reference to HealingComponent; if the Character is a member of the Brigade, it doesn't need the reference")]
		public BaseHealingComponent healingComponent;

		[Header("Berseker")]
		public OLOGfxEffect bersekerEffectReference;

		[Header("Merman Song")]
		public ParticleSystem mermanSongParticleReference;
		
		[Header("Autoshutdown")]
		[Tooltip("Disable this chara at start")]
		public bool autoStop;

		[Header("Events")]
		public DamageEvent damageReceivedEvent = new DamageEvent();
		public DeathEvent deathEvent = new DeathEvent();
		public StunEvent stunEvent = new StunEvent();
		public FreezeEvent freezeEvent = new FreezeEvent();
		public ParryEvent parryEvent = new ParryEvent();

		/// <summary>
		/// Collider found on the assigned rigidbody, refreshed whenever RigidBody is set.
		/// </summary>
		Collider2D m_characterPhysicsCollider;

		bool m_damageEnabled = true;

		bool m_isDead;
		bool m_isPanic;
		bool m_isInvulnerable;
		bool m_isStunned;
		bool m_isFreezed;
		bool m_isAwakeningFromStun;
		bool m_isAwakeningFromFreeze;
		bool m_isHealing;
		bool m_isBerseker;
		DeathType m_deathType;
		/// <summary>
		/// Constraints restored by PhysicsUnfreeze; captured when RigidBody is set and again each
		/// time PhysicsFreeze runs.
		/// </summary>
		RigidbodyConstraints2D m_beforeFreezeConstraints;
		CharacterCollisionInfo m_collisionInfo;
		Renderer m_renderer;
		MaterialProperties m_materialProperties;

		/// <summary>
		/// Static, so one manager and its enemy target set are shared by every Character.
		/// </summary>
		static CharacterGroupManager m_characterGroupManager = new CharacterGroupManager();
		
		/// <summary>
		/// A single instance that ReceiveAttack overwrites on each accepted hit; other code reads
		/// it through ReceivedAttackInfo.
		/// </summary>
		AttackInfo m_receivedAttackInfo = new AttackInfo();

		Vector2 m_velocityCache;
		Vector2 m_forceAccumulator;

		Brigade m_belongingBrigade;
		Character m_chasedCharacter;

		/// <summary>
		/// Fixed pool of slots filled in Start; entries are reused rather than added, so its size
		/// stays at the count given there.
		/// </summary>
		List<TimedAttackTechnique> m_timedAttackTechniqueList = new List<TimedAttackTechnique>();
		
		PausableObjectAnimator m_pausableObjectAnimator = new PausableObjectAnimator();
		
		/// <summary>
		/// When non-null, attack impulses are stored in VelocityFromAttackCache or
		/// AccumulatedForceFromAttack instead of acting on the rigidbody.
		/// </summary>
		public Brigade BelongingBrigade
		{
			get{ return m_belongingBrigade; }

			set
			{
				m_belongingBrigade = value;
			}
		}

		public bool DamageEnabled
		{
			// A dead character reports false whatever the stored flag holds, so SetDead can set
			// the flag to true and it only takes effect once the character is revived.
			get { return !IsDead && m_damageEnabled; }
			set { m_damageEnabled = value; }
		}

		public override Rigidbody2D RigidBody
		{
			get
			{
				return charaRigidBody;
			}

			// Besides storing the body, this records its constraints as the unfreeze baseline and
			// caches its collider. When the body carries a CharacterCollisionInfo, it configures
			// that component for the terrain and wall layers and copies the previous info's state
			// into it before replacing it. OnEnable reassigns the serialized body through here to
			// run this setup.
			set
			{
				charaRigidBody = value;
				m_beforeFreezeConstraints = charaRigidBody.constraints;
				m_characterPhysicsCollider = charaRigidBody.GetComponent<Collider2D>();

				var r = charaRigidBody.GetComponent<CharacterCollisionInfo>();
				if(r != null)
				{
					r.SetupCollisionInfo(terrainLayer | wallsLayer,groundCheckerRadius);

					if(m_collisionInfo != null)
					{
						r.CopyState(m_collisionInfo);
					}

					m_collisionInfo = r;
				}
			}
		}

		public CharacterCollisionInfo GetCharacterCollisionInfo()
		{
			return m_collisionInfo;
		}

		public bool IsPaused
		{
			get
			{
				return m_pausableObjectAnimator.IsPaused;
			}
		}

		public override EventWithParameters EndEvent
		{
			get
			{
				return deathEvent;
			}
		}

		public Animator Animator
		{
			get
			{
				return animator;
			}
			
			// Rebinds pause handling to the new animator; the cached renderer and material
			// properties are refreshed only for a non-null animator.
			set
			{
				animator = value;
				m_pausableObjectAnimator.SetTargetAnimator(animator);
				if(animator != null)
				{
					m_renderer = animator.GetComponent<Renderer>();
					m_materialProperties = animator.GetComponent<MaterialProperties>();
				}
			}
		}

		public Renderer Renderer
		{
			get{ return m_renderer; }
		}

		public MaterialProperties MaterialProperties
		{
			get{ return m_materialProperties; }
		}

		public AttackInfo ReceivedAttackInfo
		{
			get { return m_receivedAttackInfo; }
		}

		/// <summary>
		/// This and the other contact queries below return false, or zero speed, when no collision
		/// info was found on the body.
		/// </summary>
		public bool IsOnGround
		{
			get
			{
				return m_collisionInfo != null && m_collisionInfo.IsOnGround;
			}
		}
		public Vector2 GroundRelativeSpeed
		{ 
			get
			{
				return m_collisionInfo != null ? m_collisionInfo.GroundRelativeSpeed : Vector2.zero;
			}
		}

		public bool IsOnCeil
		{
			get
			{
				return m_collisionInfo != null && m_collisionInfo.IsOnCeil;
			}
		}
		
		public bool IsOnWallLeft
		{
			get
			{
				return m_collisionInfo != null && m_collisionInfo.IsOnWallLeft;
			}
		}

		public bool IsOnWallRight
		{
			get
			{
				return m_collisionInfo != null && m_collisionInfo.IsOnWallRight;
			}
		}

		/// <summary>
		/// Toggles both the cached renderer and the berserk effect; either may be absent.
		/// </summary>
		public void Show()
		{
			if (m_renderer != null)
			{
				m_renderer.enabled = true;
			}
			
			if (bersekerEffectReference != null)
			{
				bersekerEffectReference.Show();
			}
		}

		public void Hide()
		{
			if (m_renderer != null)
			{
				m_renderer.enabled = false;
			}
			
			if (bersekerEffectReference != null)
			{
				bersekerEffectReference.Hide();
			}
		}

		/// <summary>
		/// Saves the current constraints before locking everything. A second call before
		/// PhysicsUnfreeze would save FreezeAll as the baseline, which SetFreezed avoids through
		/// its m_isFreezed guard.
		/// </summary>
		public void PhysicsFreeze()
		{
			if(RigidBody != null)
			{
				m_beforeFreezeConstraints = RigidBody.constraints;
				RigidBody.constraints = RigidbodyConstraints2D.FreezeAll;
			}
		}
		public void PhysicsUnfreeze()
		{
			if(RigidBody != null)
			{
				RigidBody.constraints = m_beforeFreezeConstraints;
			}
		}

		public void ResetSpeed()
		{
			if(RigidBody != null)
			{
				RigidBody.velocity = Vector2.zero;
			}
		}

		public bool IsDead 
		{
	    	get{ return m_isDead; }
	    	set{ m_isDead = value; }
		}

		public bool IsPanic
		{
			get{ return m_isPanic;}
			set{m_isPanic = value;}
		}

		public bool IsInvulnerable
		{
			get{ return m_isInvulnerable;}
			set{m_isInvulnerable = value;}
		}
		/// <summary>
		/// Stun and freeze report false once dead, even if their flags were left set.
		/// </summary>
		public bool IsStunned { get{ return m_isStunned && !IsDead; }}
		public bool IsAwakeningFromStun { get{ return m_isAwakeningFromStun; }}
		public bool IsFreezed { get{ return m_isFreezed && !IsDead; }}
		public bool IsAwakeningFromFreeze { get{ return m_isAwakeningFromFreeze; }}
		public bool IsHealing 
		{ 
		    get => m_isHealing;
		    set => m_isHealing = value;
		}
		public bool IsBerseker 
		{ 
		    get => m_isBerseker;
		    set => m_isBerseker = value;
		}
		public DeathType DeathType { get { return m_deathType; }}

		/// <summary>
		/// Runs once; later calls return before the event is sent again. Stun and freeze flags are
		/// cleared but rigidbody constraints are left as they are. Setting DamageEnabled re-arms
		/// damage for after a revival, since its getter stays false while dead.
		/// </summary>
		public void SetDead(DeathType deathType)
		{
			if (m_isDead) { return; }
			m_isDead = true;
			m_isStunned = false;
			m_isAwakeningFromStun = false;
			m_isFreezed = false;
			m_isAwakeningFromFreeze = false;
			m_deathType = deathType;
			
			deathEvent.SetDeathType(deathType);
			deathEvent.SendDeathEvent();
			
			DamageEnabled = true;
			
		}

		/// <summary>
		/// Durations come from the last attack cached by ReceiveAttack, so call this after the hit
		/// that caused the stun. Calls while already stunned or dead do nothing.
		/// </summary>
		public void SetStunned()
		{
			if(m_isStunned || IsDead){ return; }
			m_isStunned = true;
			stunEvent.SetStunDuration(m_receivedAttackInfo.StunInfo.stunDuration);
			stunEvent.SetAwakeningDuration(m_receivedAttackInfo.StunInfo.awakeningDuration);
			stunEvent.SendStunEvent();
		}

		/// <summary>
		/// Works like SetStunned for freezing, and also locks the rigidbody through PhysicsFreeze.
		/// </summary>
		public void SetFreezed()
		{
			if(m_isFreezed || IsDead){ return; }
			m_isFreezed = true;
			freezeEvent.SetFreezeDuration(m_receivedAttackInfo.FreezeInfo.freezeDuration);
			freezeEvent.SetAwakeningDuration(m_receivedAttackInfo.FreezeInfo.awakeningDuration);
			freezeEvent.SendFreezeEvent();
			PhysicsFreeze();
		}

		public void ResetStunned()
		{
			m_isStunned = false;
			m_isAwakeningFromStun = false;
		}

		/// <summary>
		/// Restores the saved constraints even when the character was not frozen, putting back
		/// whatever was recorded last.
		/// </summary>
		public void ResetFreezed()
		{
			m_isFreezed = false;
			m_isAwakeningFromFreeze = false;
	        PhysicsUnfreeze();
		}

		public void ResetBerseker()
		{
		    IsBerseker = false;
		}

		public void ResetRigidBody()
		{
	        if(RigidBody != null)
	        {
	            RigidBody.velocity = Vector2.zero;
	        }
	    }

		public void SetAwakeningFromStun()
		{
	        m_isAwakeningFromStun = true;
	    }

		public void SetAwakeningFromFreeze()
		{
		    m_isAwakeningFromFreeze = true;
		}

		/// <summary>
		/// These four read collision info with no null check, so a body with a
		/// CharacterCollisionInfo must have been assigned first.
		/// </summary>
		public Vector2 GroundNormalLeft
		{
			get
			{
				return m_collisionInfo.GroundNormalLeft;
			}
		}

		public Vector2 GroundNormalRight
		{
			get
			{
				return m_collisionInfo.GroundNormalRight;
			}
		}

		public Vector2 GroundDirectionLeft
		{
			get
			{
				return m_collisionInfo.GroundBinormalLeft;
			}
		}

		public Vector2 GroundDirectionRight
		{
			get
			{
				return m_collisionInfo.GroundBinormalRight;
			}
		}

		public CharacterSide GetCharacterSide
		{
			get
			{
				// Facing follows the sign of the horizontal scale: 1 gives RIGHT, while -1 and
				// also 0 give LEFT.
				return (this.transform.localScale.x > 0) ? CharacterSide.RIGHT : CharacterSide.LEFT;
			}
		}

		/// <summary>
		/// Returns 0 when no collision info exists.
		/// </summary>
		public float GetDistanceFromGround(float maxDistance)
		{
			if(m_collisionInfo != null)
			{
				return m_collisionInfo.GetDistanceFromGround(maxDistance);
			}

			return 0;
		}

		public static CharacterGroupManager CharacterGroupManager
		{
			get
			{
				return m_characterGroupManager;
			}
		}

		public Collider2D CharacterPhysicsCollider
		{
			get
			{
				return m_characterPhysicsCollider;
			}
		}

		public void SetGravityScale(float newGSCale)
		{
			if(RigidBody != null)
			{
				RigidBody.gravityScale = newGSCale;
			}
		}

		/// <summary>
		/// Nothing happens if the group is unchanged. Removal runs while characterGroup still holds
		/// the old group and the addition runs after it changes, so each manager call sees the
		/// matching group. Log2 of the group's mask gives the index of its highest set bit: a mask
		/// of 256 yields layer 8, and an empty mask yields 0.
		/// </summary>
		public void SetCharacterGroup(CharacterGroup group)
		{
	        if(group != characterGroup)
	        {
				if (addToEnemyTargetSet)
				{
	            	CharacterGroupManager.RemoveFromEnemyTargetSet(this);
				}
	            characterGroup = group;
				if (addToEnemyTargetSet)
				{
	            	CharacterGroupManager.AddToEnemyTargetSet(this);
				}

	            // The group gives a layer mask; the object takes the layer it names.
	            gameObject.layer = System.Numerics.BitOperations.Log2((uint)GameDB.Instance.layerGroup.GetLayerByGroup(characterGroup).value);
	        }
	    }

		/// <summary>
		/// Returns false with no side effects when damage is disabled. It returns false with only a
		/// parry event when BitMaskUtil.IsFullyFiltered reports the attack's parry layer as covered
		/// by immuneAttackMask. Otherwise it returns true, even when the parry module blocks the
		/// hit or the character is invulnerable.
		/// </summary>
		public bool ReceiveAttack(AttackInfo attackinfo)
		{
			if (DamageEnabled)
			{
				if(BitMaskUtil.IsFullyFiltered(attackinfo.ParryLayer,immuneAttackMask))
				{
					parryEvent.SendParryEvent();
					return false;
				}

				m_receivedAttackInfo.IsValid = true;
				// From here on, the steps work on m_receivedAttackInfo after CopyTo; the damage
				// mode for the impulse is still read from the argument.
				attackinfo.CopyTo(ref m_receivedAttackInfo);

				parryModule.TryBlockAttack(ref m_receivedAttackInfo);
				
				BitMask freezeAppliedMask = m_receivedAttackInfo.FreezeInfo.freezeMask;

				// Invulnerability zeroes damage and drops the freeze mask reported in the event,
				// but the stun mask and the impulse still apply.
				if(IsInvulnerable)
				{
					freezeAppliedMask = 0;
					m_receivedAttackInfo.Damage = 0.0f;
				}

				// Scaling must come before the impulse so that uppercut hits push with the scaled
				// vector.
				ApplyUppercutImpulseScale(ref m_receivedAttackInfo);
				ApplyAttackImpulse(m_receivedAttackInfo.Impulse, attackinfo.Mode);

				damageReceivedEvent.SetAttackType (m_receivedAttackInfo.AttackType);
				damageReceivedEvent.SetDamage (m_receivedAttackInfo.Damage);
				damageReceivedEvent.SetStunMask (m_receivedAttackInfo.StunInfo.stunMask);
				damageReceivedEvent.SetFreezeMask (freezeAppliedMask);
				damageReceivedEvent.SetImmediateRespawn (m_receivedAttackInfo.ImmediateRespawn);
				// Reported as parried when the parry module set a valid BlockedBy.
				damageReceivedEvent.SetParried(!m_receivedAttackInfo.BlockedBy.IsInvalid());
				damageReceivedEvent.SendDamageEvent ();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Linear search for the first slot with this UID, which may already have expired. Returns
		/// its hit time, or 0 when nothing matches or the pool is still empty before Start.
		/// </summary>
		public float GetTimedAttackTechnique(int techniqueUID)
		{
			float matchingHitTime = 0;
			for(int i = 0; i < m_timedAttackTechniqueList.Count; i ++)
			{
				TimedAttackTechnique timedAttackTechnique = m_timedAttackTechniqueList[i];
				
				if (timedAttackTechnique.techniqueUID == techniqueUID)
				{
					matchingHitTime = timedAttackTechnique.hitTime;
					break;
				}
			}

			return matchingHitTime;
		}

		/// <summary>
		/// Reuses the first slot whose expiry is at or before the new hit time: a slot expiring at
		/// 5 is taken by a hit at 6 but not by one at 4. When every slot is still active, the call
		/// records nothing.
		/// </summary>
		public void SetTimedAttackTechnique(int techniqueUID, float hitTime, float expireTime)
		{
			for(int i = 0; i < m_timedAttackTechniqueList.Count; i ++)
			{
				TimedAttackTechnique timedAttackTechnique = m_timedAttackTechniqueList[i];

				if (hitTime >= timedAttackTechnique.expireTime)
				{
					timedAttackTechnique.techniqueUID = techniqueUID;
					timedAttackTechnique.hitTime = hitTime;
					timedAttackTechnique.expireTime = expireTime;
					break;
				}
			}
		}

		/// <summary>
		/// Revives the character and clears stun, freeze (restoring constraints), berserk, timed
		/// attacks and velocity. Panic, invulnerability and healing flags are left unchanged.
		/// </summary>
		public void ResetCharacterState()
		{
	        m_isDead = false;
	        ResetStunned();
	        ResetFreezed();
		    ResetBerseker();
	        ResetTimedAttackTechniqueList();
	        ResetRigidBody();
		}

		/// <summary>
		/// Clamps to maxSpeedUnderAttack while keeping the direction: with a limit of 10, a
		/// velocity of (12, 16) with magnitude 20 becomes (6, 8). Requires a rigidbody.
		/// </summary>
		public void SetVelocityFromAttack(Vector2 velocity)
		{
			float maxSpeedAllowed = GameDB.Instance.gameConstants.maxSpeedUnderAttack;

			if (velocity.magnitude >= maxSpeedAllowed)
			{
				RigidBody.velocity = velocity.normalized * maxSpeedAllowed;
			}
			else
			{
				RigidBody.velocity = velocity;
			}
		}

		/// <summary>
		/// The impulse is applied first and the resulting velocity is then clamped, so prior motion
		/// counts toward the limit. For example, moving at 8 with a limit of 10, an impulse adding
		/// 5 units of speed in the same direction leaves the speed at 10.
		/// </summary>
		public void ApplyForceFromAttack(Vector2 force)
		{
			float maxSpeedAllowed = GameDB.Instance.gameConstants.maxSpeedUnderAttack;

			RigidBody.AddForce (force, ForceMode2D.Impulse);

			Vector2 newSpeed = RigidBody.velocity;
			if (newSpeed.magnitude > maxSpeedAllowed)
			{
				RigidBody.velocity = RigidBody.velocity.normalized * maxSpeedAllowed;
			}
		}

		/// <summary>
		/// Holds the attack velocity for Brigade members instead of applying it; each VELOCITY hit
		/// overwrites it.
		/// </summary>
		public Vector2 VelocityFromAttackCache
		{
			get
			{
				return m_velocityCache;
			}

			set
			{
				m_velocityCache = value;
			}
		}

		/// <summary>
		/// Each FORCE hit on a Brigade member adds to this; nothing in this class clears it.
		/// </summary>
		public Vector2 AccumulatedForceFromAttack
		{
			get
			{
				return m_forceAccumulator;
			}

			set
			{
				m_forceAccumulator = value;
			}
		}

		public Character ChasedCharacter
		{
				get
				{
					return m_chasedCharacter;
				}
	
			set
			{
					m_chasedCharacter = value;
			}
		}
		
		public void SubscribeToGamePauseEvent()
		{
			m_pausableObjectAnimator.SetTargetAnimator(animator);
			m_pausableObjectAnimator.SubscribeToGamePauseEvent(null);
		}
		
		public void UnsubscribeFromGamePauseEvent()
		{
			m_pausableObjectAnimator.UnsubscribeFromGamePauseEvent();
		}
		
		/// <summary>
		/// Clears the cached attack's valid flag at the end of each unpaused frame, so the flag
		/// marks only a hit from the current frame. While paused, the flag survives.
		/// </summary>
		public void LastFrameUpdate()
		{
			if(m_pausableObjectAnimator.IsPaused)
				return;

			m_receivedAttackInfo.IsValid = false;
		}
    
		//--------------------------------------------
		void OnEnable()
		{
			// Reassigning through the property reruns its collision and constraint setup each time
			// the component is enabled.
			if (charaRigidBody != null)
			{
				RigidBody = charaRigidBody;
			}

			if (addToEnemyTargetSet)
			{
				CharacterGroupManager.AddToEnemyTargetSet(this);
			}
			
			LastUpdateObserver lastUpdateObserver = LastUpdateObserver.Instance;
			if(lastUpdateObserver != null)
				lastUpdateObserver.Register(gameObject, this);
			
			SubscribeToGamePauseEvent();
		}
		
		/// <summary>
		/// Creates the timed-attack pool here, so its slots don't exist before Start. With autoStop
		/// set, the component disables itself, which runs OnDisable and undoes OnEnable's
		/// registrations.
		/// </summary>
		void Start()
		{
			if(attackManager != null)
				attackManager.SetAttackingCharacter(this);
			
			if(animator != null)
			{
				m_renderer = animator.GetComponent<Renderer>();
				m_materialProperties = animator.GetComponent<MaterialProperties>();
			}
			if(entitySpeaker != null)
				entitySpeaker.SetSpeakerId(characterId);

			InitTimedAttackTechnique(timedAttackTechniqueCount);
			
			if(autoStop)
			{
				this.enabled = false;
			}

			LastUpdateObserver.Instance.Register(gameObject, this);
		}

		/// <summary>
		/// Invalidates the cached attack and reverses OnEnable's target-set entry, observer
		/// registration and pause subscription.
		/// </summary>
		void OnDisable()
		{
			m_receivedAttackInfo.IsValid = false;

			if (addToEnemyTargetSet)
			{
				CharacterGroupManager.RemoveFromEnemyTargetSet(this);
			}
			
			LastUpdateObserver lastUpdateObserver = LastUpdateObserver.Instance;
			if(lastUpdateObserver != null)
				lastUpdateObserver.Unregister(gameObject);
			
			UnsubscribeFromGamePauseEvent();
		}

		//--------------------------------------------
		private void InitTimedAttackTechnique(int maxTimedAttackTechnique)
		{
			// Clears first so that a repeated call leaves exactly the requested number of fresh
			// slots; a count of zero or less leaves the pool empty.
			m_timedAttackTechniqueList.Clear();
	
			for(int i = 0; i < maxTimedAttackTechnique; i ++)
			{
				m_timedAttackTechniqueList.Add(new TimedAttackTechnique());
			}
		}

		private void ResetTimedAttackTechniqueList()
		{
			for(int i = 0; i < m_timedAttackTechniqueList.Count; i ++)
			{
				TimedAttackTechnique timedAttackTechnique = m_timedAttackTechniqueList[i];
				timedAttackTechnique.Reset();
			}
		}

		/// <summary>
		/// Without a rigidbody the hit has no physical effect; modes other than FORCE and VELOCITY
		/// are ignored.
		/// </summary>
		private void ApplyAttackImpulse(Vector2 impulse, DamageMode damageMode)
		{
			if(RigidBody != null)
			{
	            switch (damageMode)
	            {
	                case DamageMode.FORCE:
	                {
	                    // Scaling by mass before an impulse-mode AddForce makes the velocity
	                    // change equal the impulse whatever the mass: mass 2 and impulse (4, 0)
	                    // give a force of (8, 0) and a change of (4, 0). Without the flag, the
	                    // change is the impulse divided by the mass.
	                    float impulseMass = ignoreMassOnAttackImpulse ? RigidBody.mass : 1.0f;
	                    Vector2 forceToApply = impulse * impulseMass;

	                    // Brigade members accumulate the force rather than receiving it now.
	                    if (BelongingBrigade != null)
						{
							AccumulatedForceFromAttack += forceToApply;
						}
						else
						{
							ApplyForceFromAttack(forceToApply);
						}
						
						break;
	                }
					case DamageMode.VELOCITY:
						if(BelongingBrigade != null)
						{
							VelocityFromAttackCache = impulse;
						}
						else
						{
							SetVelocityFromAttack(impulse);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Scales component-wise, and only for uppercuts: an impulse of (2, 5) with a scale of (1,
		/// 0.5) becomes (2, 2.5).
		/// </summary>
		private void ApplyUppercutImpulseScale(ref AttackInfo receivedAttackInfo)
		{
			if (receivedAttackInfo.AttackType == AttackType.UPPERCUT)
			{
				Vector2 tempImpulse = receivedAttackInfo.Impulse;
				tempImpulse.Scale(uppercutImpulseScale);
				receivedAttackInfo.Impulse = tempImpulse;
			}
		}
	}
}
