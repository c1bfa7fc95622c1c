/*
 * Drives a dash special for a formation. Setup registers the special, subscribes to the dash
 * formation's state event and binds a continuous attack to the special's character. Update
 * requests a timed dash in the input direction. On activation, the state handler turns on
 * protection modules, the dash attack, the damage listener and motion blocking, and it turns them
 * all off again for any other state. An unparried hit during the dash forces it to abort.
 */
using System;
using UnityEngine;

namespace Storybook
{
	[Serializable]
	public class DashLogic
	{
		/// <summary>
		/// Kept as one delegate so the same instance is passed when subscribing in setup and when
		/// unsubscribing in the finalizer.
		/// </summary>
		private ListenerMethod<DashFormation.ActivationState> m_dashFormationEventMethod;
		[NonSerialized]
		private DashFormation m_dashFormation;
		[NonSerialized]
		private Brigade m_brigade;

		[Tooltip("ID of the dash special")]
		public ObjectId dashSpecialId = new ObjectId("Dash Special Id", ObjectId.Usage.Animator);
		[Tooltip("Protection modules Id to activate/deactivate on brigade charas during the dash")]
		public ObjectId dashProtectionModule = new ObjectId("Dash protection module", ObjectId.Usage.Animator);
		[Tooltip("Duration of the dash")]
		public float dashDuration;
		[Tooltip("Attack performed during the dash")]
		public ContinuousAttack dashAttack;

		public DashLogic ()
		{
			m_dashFormationEventMethod = new ListenerMethod<DashFormation.ActivationState> (DashFormationEvent);
		}
		~DashLogic()
		{
			if (m_dashFormation != null)
			{
				m_dashFormation.UnsubscribeFromDashStateEvent (m_dashFormationEventMethod);
			}
		}

		public void SetupDashLogic(IFormation formation)
		{
			formation.AddSpecial (dashSpecialId);
			FormationManager formationManager = formation.GetFormationManager ();
			if (formationManager != null)
			{
				// Only set when a formation manager exists; the special block below checks it
				// before use.
				m_dashFormation = formation.GetFormationManager ().dashFormation;
				m_dashFormation.SubscribeToDashStateEvent (m_dashFormationEventMethod);
				m_brigade = formationManager.brigade;
			}

			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null && m_dashFormation != null)
			{
				ISpecial special = specialManager.GetSpecialById (dashSpecialId);
				m_dashFormation.SetDashSpecial (special);
				ObjectId charaId = special.GetAssociatedCharaId ();
				// Binds dashAttack to the first character whose id matches the special's
				// associated character; the loop stops at that match.
				for (int i = 0; i < formation.GetCharacterCount (); ++i)
				{
					Character character = formation.GetCharacterInSlot (i);
					if (character.characterId == charaId)
					{
						dashAttack.SetupContinuousAttack (character, false);
						break;
					}
				}
			}
		}

		public void Update(float horizontal, bool dashActivation)
		{
			// Direction comes from the sign of horizontal: 0.3 dashes right, while 0 or any
			// negative value dashes left; every request lasts dashDuration.
			if (dashActivation) 
			{
				m_dashFormation.ActivationRequest ((horizontal > 0.0f) ? CharacterSide.RIGHT : CharacterSide.LEFT, dashDuration);
			}
		}


		/// <summary>
		/// Adds OnDashAttacked to the brigade damage event; EndLogic removes it, and the state
		/// handler calls both itself.
		/// </summary>
		public void ResetLogic()
		{
			m_brigade.brigadeDamageEvent.damageEvent.AddListener (OnDashAttacked);
		}


		public void EndLogic()
		{
			m_brigade.brigadeDamageEvent.damageEvent.RemoveListener (OnDashAttacked);
		}

		private void DashFormationEvent(DashFormation.ActivationState dashState)
		{
			// Any state other than ACTIVATED ends the dash effects, including aborts.
			if (dashState == DashFormation.ActivationState.ACTIVATED)
			{
				EnableProtectionModule (true);
				dashAttack.StartAttack ();
				// Listens for hits while the special runs, since the controller that asked for it has
				// already ended this logic.
				ResetLogic ();
				m_dashFormation.GetFormationModule ().IsMotionBlocked = true;
			}
			else
			{
				EnableProtectionModule (false);
				dashAttack.EndAttack ();
				EndLogic ();
				m_dashFormation.GetFormationModule ().IsMotionBlocked = false;
			}
		}

		/// <summary>
		/// Turns the dash protection module on or off for each character in the dash formation.
		/// </summary>
		private void EnableProtectionModule(bool enableModule)
		{
			for (int i = 0; i < m_dashFormation.GetCharacterCount (); ++i)
			{
				Character character = m_dashFormation.GetCharacterInSlot (i);
				character.parryModule.EnableProtectionModule (dashProtectionModule, enableModule);
			}
		}


		/// <summary>
		/// Unparried hits abort the dash unless the dash formation reports that it needs a reset.
		/// </summary>
		private void OnDashAttacked(EventParameters parameters)
		{
			if (!m_dashFormation.NeedReset ())
			{
				bool parried = parameters.GetBoolParameter (DamageEvent.PARRIED);
				if (!parried) 
				{
					m_dashFormation.ForceAbort ();
				}
			}
		}
	}
}
