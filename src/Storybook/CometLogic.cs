/*
 * Drives a comet special for a formation. Setup registers the special, subscribes to the comet
 * formation's state event and binds a contact attack to the character tied to the special. Update
 * then requests activation when comet input arrives while the formation is airborne. State changes
 * arrive through CometFormationEvent, which switches protection modules, the contact attack, the
 * damage listener and motion blocking on or off together. A terminated comet also spawns an
 * explosion whose scale and damage follow the distance covered. SetupCometLogic must run before
 * Update, ResetLogic or EndLogic, because those use the formation, comet formation and brigade it
 * stores.
 */
using System;
using UnityEngine;

namespace Storybook
{
	[Serializable]
	public class CometLogic
	{
		/// <summary>
		/// One delegate object is kept for the life of the instance, so the subscription made in
		/// setup and the unsubscription in the finalizer pass the same instance.
		/// </summary>
		private ListenerMethod<CometFormation.ActivationState> m_cometFormationEventMethod;
		[NonSerialized]
		private IFormation m_activeFormation;
		[NonSerialized]
		private CometFormation m_cometFormation;
		[NonSerialized]
		private Brigade m_brigade;

		[Tooltip("Protection modules Id to activate/deactivate on brigade charas")]
		public ObjectId protectionModuleId = new ObjectId("Protection Module id", ObjectId.Usage.Animator);
		[Tooltip("ID of the comet skill")]
		public ObjectId cometSpecialId = new ObjectId("Comet special id", ObjectId.Usage.Animator);

		[Header("Attack section")]
		[Tooltip ("Id of the explosion comet attack effect")]
		public ObjectId cometEffectId = new ObjectId ("Comet Effect ID", ObjectId.Usage.Animator);
		[Tooltip("Attack data relative to the explosion comet attack")]
		public AttackData attackData;
		[Tooltip("Explosion Min damage value, corresponding to the min comet distance, this value will override the value inside attackData")]
		public float damageMin;
		[Tooltip("Explosion Max damage value, corresponding to the max comet distance, this value will override the value inside attackData")]
		public float damageMax;
		[Tooltip("Explosion Min scale value, corresponding to the min comet distance")]
		public float scaleMin;
		[Tooltip("Explosion Max scale value, corresponding to the max comet distance")]
		public float scaleMax;
		[Tooltip("\"Comet Distance\" vs \"ScaleDamageMultiplier\" curve to configure the size of the comet attack effect, its hit bounding box and the corresponding damage value. DamageMin/Max and ScaleMin/Max will be multiply by this value")]
		public AnimationCurve attackScaleCurve;
		[Tooltip ("Stun info relative to the Explosion comet attack")]
		public StunInfo stunInfo;
		[Tooltip("Physics layer identifing the objects that will be hit by the explosion")]
		public LayerMask collisionLayerMask;
		[Tooltip("Offset, relative to formation baricentric position, of the comet attack")]
		public Vector3 attackOffset;
		/// <summary>
		/// One-slot buffer for the terrain raycast in PerformCometAttack; RaycastNonAlloc writes at
		/// most as many hits as the buffer holds, so only one hit is ever read.
		/// </summary>
		[NonSerialized]
		private RaycastHit2D[] m_attackRayResult = new RaycastHit2D[1];

		[Tooltip("Contact attack performed during the comet")]
		public ContinuousAttack cometContactAttack;

		public CometLogic ()
		{
			m_cometFormationEventMethod = new ListenerMethod<CometFormation.ActivationState> (CometFormationEvent);
		}
		/// <summary>
		/// Unsubscribes only if setup found a comet formation; a logic whose formation had no
		/// manager never subscribed.
		/// </summary>
		~CometLogic()
		{
			if (m_cometFormation != null)
			{
				m_cometFormation.UnsubscribeFromCometStateEvent (m_cometFormationEventMethod);
			}
		}

		/// <summary>
		/// Stores the formation as the active one; it is used later for the ground check in Update
		/// and for the terrain layer of the explosion raycast.
		/// </summary>
		public void SetupCometLogic(IFormation startFormation)
		{
			startFormation.AddSpecial (cometSpecialId);
			m_activeFormation = startFormation;

			FormationManager formationManager = startFormation.GetFormationManager ();
			if (formationManager != null)
			{
				// The comet formation is only set when a formation manager exists; the special
				// manager block below dereferences it, so it runs only when the formation is set.
				m_cometFormation = startFormation.GetFormationManager ().cometFormation;
				m_cometFormation.SubscribeToCometStateEvent (m_cometFormationEventMethod);
				m_brigade = formationManager.brigade;
			}

			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null && m_cometFormation != null)
			{
				ISpecial special = specialManager.GetSpecialById (cometSpecialId);
				m_cometFormation.SetCometSpecial (special);
				ObjectId charaId = special.GetAssociatedCharaId ();
				// Binds the contact attack to the first character whose id matches the special's
				// associated character; if no character matches, the attack is left unbound.
				for (int i = 0; i < startFormation.GetCharacterCount (); ++i)
				{
					Character character = startFormation.GetCharacterInSlot (i);
					if (character.characterId == charaId)
					{
						cometContactAttack.SetupContinuousAttack (character, false);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Activation is only requested while the formation is off the ground; on the ground the
		/// input is ignored.
		/// </summary>
		public void Update(bool cometActivation)
		{
			if (cometActivation && !m_activeFormation.IsFormationOnGround ()) 
			{
				m_cometFormation.ActivationRequest ();
			}
		}

		/// <summary>
		/// Registers OnCometAttacked on the brigade's damage event, and EndLogic removes the same
		/// handler; CometFormationEvent calls this pair itself on activation and on every other
		/// state.
		/// </summary>
		public void ResetLogic()
		{
			m_brigade.brigadeDamageEvent.damageEvent.AddListener (OnCometAttacked);
		}


		public void EndLogic()
		{
			m_brigade.brigadeDamageEvent.damageEvent.RemoveListener (OnCometAttacked);
		}

		private void CometFormationEvent(CometFormation.ActivationState cometState)
		{
			// ACTIVATED turns protection, contact attack and motion block on; every other state turns
			// them off, and only TERMINATED also explodes.
			if (cometState == CometFormation.ActivationState.ACTIVATED)
			{
				EnableProtectionModule (true);
				cometContactAttack.StartAttack ();
				// Listens for hits while the special runs, since the controller that asked for it has
				// already ended this logic.
				ResetLogic ();
				m_cometFormation.GetFormationModule ().IsMotionBlocked = true;
			}
			else
			{
				if (cometState == CometFormation.ActivationState.TERMINATED)
				{
					PerformCometAttack ();
				}

				EnableProtectionModule (false);
				cometContactAttack.EndAttack ();
				EndLogic ();
				m_cometFormation.GetFormationModule ().IsMotionBlocked = false;
			}
		}

		/// <summary>
		/// Applies the same protection module id, on or off, to each character in the comet
		/// formation.
		/// </summary>
		private void EnableProtectionModule(bool enableModule)
		{
			for (int i = 0; i < m_cometFormation.GetCharacterCount (); ++i)
			{
				Character character = m_cometFormation.GetCharacterInSlot (i);
				character.parryModule.EnableProtectionModule (protectionModuleId, enableModule);
			}
		}

		/// <summary>
		/// A hit that is not parried forces the comet to abort, unless the comet formation reports
		/// that it needs a reset; parried hits are ignored.
		/// </summary>
		private void OnCometAttacked(EventParameters parameters)
		{
			if (!m_cometFormation.NeedReset ())
			{
				bool parried = parameters.GetBoolParameter (DamageEvent.PARRIED);
				if (!parried)
				{
					m_cometFormation.ForceAbort ();
				}
			}
		}

		private void PerformCometAttack()
		{
			EffectSystem effectySystem = EffectSystem.Instance;
			GameObject effectGO = effectySystem.SpawnBombEffect (cometEffectId);
			// No explosion happens if the effect system returns no object.
			if (effectGO == null)
			{
				return;
			}

			// The explosion is anchored to the first slot of the comet formation's configuration
			// and then shifted by attackOffset.
			Vector3 formationPos = m_cometFormation.GetFormationConfiguration ().GetSlotByIndex (0).transform.position;
			Vector3 attackPos = formationPos + attackOffset;
			// Casts from the anchor along attackOffset, for exactly its length, on the terrain
			// layer of the active formation's first character; if terrain lies in the way, the
			// explosion is placed at the hit point instead of at the full offset.
			int rayRes = Physics2D.RaycastNonAlloc (formationPos, attackOffset, m_attackRayResult, attackOffset.magnitude, m_activeFormation.GetCharacterInSlot (0).terrainLayer);
			if (rayRes > 0)
			{
				attackPos = m_attackRayResult [0].point;
			}
			effectGO.transform.position = attackPos;
			ExplosionEffect explosionEffect = effectGO.GetComponent<ExplosionEffect> ();
			// Worked example: if the curve maps the distance covered to 0.5, scaleMin 1 and
			// scaleMax 3 give a scale of 2, and damageMin 10 and damageMax 30 give a damage of 20;
			// the clamp keeps the factor between 0 and 1 whatever the curve returns.
			float distanceFactor = Mathf.Clamp01(attackScaleCurve.Evaluate(m_cometFormation.GetDistaceCovered()));
			float scale = Mathf.Lerp (scaleMin, scaleMax, distanceFactor);
			float damage = Mathf.Lerp (damageMin, damageMax, distanceFactor);
			explosionEffect.SetParams (scale, false);
			// Setting min and max to the same value makes the explosion deal one fixed damage,
			// replacing whatever range attackData held.
			attackData.DamageMin = damage;
			attackData.DamageMax = damage;
			explosionEffect.attackTechnique.attackData = attackData;
			explosionEffect.attackTechnique.stunInfo = stunInfo;
			explosionEffect.collisionMaskLayer = collisionLayerMask;
			// The effect is activated only after its position, scale, damage, stun and collision
			// mask have been set.
			effectGO.SetActive (true);
		}
	}
}
