/*
 * Runs the wheel formation's spin skill as a state machine stepped by Update. The states go from
 * waiting for activation, to charging while the button is held on the ground, to waiting for a
 * horizontal direction, to spinning for a fixed time, and then to exiting and ending. Each Enter
 * method sets the state, makes the matching WheelSpinPhysics, HUD and wheel configuration calls,
 * and publishes the new state to subscribers. FixedUpdate forwards to the physics object created
 * at setup. SetupWheelSpinLogic must run before the other methods. ResetLogic subscribes to
 * brigade damage, so an unparried hit during the spin sets an abort flag that Update turns into an
 * exit.
 */
using UnityEngine;
using System;

namespace Storybook
{
	[Serializable]
	public class WheelSpinLogic
	{
		[Header("Spin Attack")]
		public ContinuousAttack wheelSpinAttack;

		[Header("Spin HUD")]
		[Tooltip("Logic component for the spin bar gauge during the charging phase")]
		public SpinChargingUI spinChargingUI;

		[Tooltip("Logic component for the spin indicator during the choose-direction phase")]
		public SpinChooseDirectionUI spinChooseDirectionUI;

		[Header("Spin Blurred Charas")]
		[Tooltip("Association between character id and blurred version to use during the spin")]
		public IdAssetLink blurredCharaList;

		[Tooltip("ID of the spin skill")]
		public ObjectId spinSpecialId = new ObjectId("Spin special id", ObjectId.Usage.Animator);

		/// <summary>
		/// The absolute horizontal input must exceed this value to pick a direction: at 0.7, an
		/// input of -0.8 picks LEFT and 0.5 picks nothing.
		/// </summary>
		[Tooltip("Horizontal threshold to choose the spinning direction")]
		public float horizontalThreshold = 0.7f;

		[Tooltip("Protection modules Id to activate/deactivate on brigade charas during the spin")]
		public ObjectId protectionModuleId = new ObjectId("Spin protection module", ObjectId.Usage.Animator);

		[Header("Timers")]
		[Tooltip("Duration of the spin charge in seconds")]
		public float spinChargeDuration = 1.0f;

		/// <summary>
		/// Fraction of the charge time spent braking the wheel; with the defaults, 0.1 × 1.0 s
		/// gives a 0.1 s brake.
		/// </summary>
		[Tooltip("Percentage of the spinChargeDuration in which the wheel will stop the rotation")]
		[Range(0.0f,1.0f)]
		public float brakeChargeDurationPercentage = 0.1f;

		[Tooltip("Spinning duration in seconds")]
		public float spinningDuration = 2.0f;

		[Tooltip("Exiting duration in seconds")]
		public float exitingDuration = 0.4f;

		[Header("Speed Acceleration")]
		[Tooltip("Graphics rotation of the chara during the spin")]
		public float graphicsRotationSpeed = 900.0f;

		[Tooltip("Spin max speed")]
		public float maxSpeed = 20.0f;

		[Tooltip("Spin acceleration")]
		public float spinAcceleration = 900.0f;

		public enum SpinState
		{
			WAIT_ACTIVATION,
			CHARGING,
			CHOOSE_DIRECTION,
			SPINNING,
			EXITING,
			END
		}

		[NonSerialized]
		private SpinState m_currentState = SpinState.WAIT_ACTIVATION;

		private EventPublisher<SpinState> m_wheelSpinStateEvent = new EventPublisher<SpinState>(2);

		[NonSerialized]
		private float m_spinChargeTimer = 0.0f;

		[NonSerialized]
		private float m_spinningTimer = 0.0f;

		[NonSerialized]
		private CharacterSide m_spinDirection = CharacterSide.LEFT;

		[NonSerialized]
		private WheelSpinPhysics m_spinPhysics = null;
		
		/// <summary>
		/// True from EnterCharging until EnterEnd. EnterExiting uses it to choose between a timed
		/// exit and ending at once, and OnSpinAttacked ignores hits while it is false.
		/// </summary>
		[NonSerialized]
		private bool m_spinIsActive = false;

		/// <summary>
		/// Set by an unparried hit and checked in the CHARGING, CHOOSE_DIRECTION and SPINNING
		/// states; EnterEnd and ResetLogic clear it.
		/// </summary>
		[NonSerialized]
		private bool m_spinAbort = false;

		[NonSerialized]
		private ISpecial m_spinSpecial = null;

		[NonSerialized]
		private WheelFormation m_wheelFormation = null;

		[NonSerialized]
		private WheelConfiguration m_wheelConfiguration = null;

		[NonSerialized]
		private Brigade m_brigade = null;

		/// <summary>
		/// A listener that is already present is not added again, so it is not registered twice.
		/// </summary>
		public void SubscribeToWheelSpinStateEvent(ListenerMethod<SpinState> stateEventDelegate)
		{
			if (m_wheelSpinStateEvent.ContainsListenerMethod(stateEventDelegate))
			{
				return;
			}
			m_wheelSpinStateEvent.AddListenerMethod(stateEventDelegate);
		}

		public void UnsubscribeFromWheelSpinStateEvent(ListenerMethod<SpinState> stateEventDelegate)
		{
			m_wheelSpinStateEvent.RemoveListenerMethod(stateEventDelegate);
		}

		public void SetupWheelSpinLogic(WheelFormation wheelFormation)
		{	
			wheelFormation.AddSpecial(spinSpecialId);
			
			SpecialManager specialManager = Brigade.SpecialManager;
			// Without a special manager, m_spinSpecial is not assigned, and while it is null
			// Update returns immediately, so the spin never starts.
			if (specialManager != null)
			{
				m_spinSpecial = specialManager.GetSpecialById(spinSpecialId);

				// We must find the character in the brigade his skill object is linked to
				ObjectId associatedCharaId = m_spinSpecial.GetAssociatedCharaId();
				for (int slotCount = 0; slotCount < wheelFormation.GetCharacterCount(); ++slotCount)
				{
					Character chara = wheelFormation.GetCharacterInSlot(slotCount);
					if (chara.characterId == associatedCharaId)
					{
						wheelSpinAttack.SetupContinuousAttack(chara, wheelFormation.wheelConfiguration.FormationTrigger, false);
						break;
					}
				}
			}

			m_wheelFormation = wheelFormation;
			m_wheelConfiguration = m_wheelFormation.wheelConfiguration;

			// The physics object is created once and kept across later setups, so it stays bound
			// to the first wheel formation passed in.
			if (m_spinPhysics == null)
			{
				m_spinPhysics = new WheelSpinPhysics(wheelFormation);
			}

			FormationManager formationManager = m_wheelFormation.GetFormationManager();
			if (formationManager)
			{
				m_brigade = formationManager.brigade;
			}
			
			FormationModule formationModule = m_wheelFormation.GetFormationModule();
			if (formationModule != null)
			{
				// The formation module must be a WheelModule here, because HasBlurredCharaList is
				// called directly on the cast result.
				WheelModule wheelModule = formationModule as WheelModule;

				spinChargingUI.SetWheelModule(wheelModule);
				spinChooseDirectionUI.SetWheelModule(wheelModule);

				// Blurred assets are instantiated under the slot parent only once per module;
				// later setups reuse the list already stored on that module.
				if (!wheelModule.HasBlurredCharaList())
				{
					blurredCharaList.InstantiateAssets(m_wheelConfiguration.GetSlotParentObject().transform, false);
					wheelModule.SetBlurredCharaList(blurredCharaList);
				}
			}
		}

		public void FixedUpdate(float dt)
		{
			m_spinPhysics.FixedUpdate(dt);
		}

		public void Update(bool spinActivation, float horizontal, float dt)
		{
			// While the special is missing or locked, the state machine does not advance, whatever
			// state it is in.
			if (m_spinSpecial == null || !m_spinSpecial.IsUnlocked())
			{
				return;
			}
			
			switch (m_currentState)
			{
				case SpinState.WAIT_ACTIVATION:
					if (spinActivation)
					{
						// A press that cannot start the spin (airborne, or VerifyUse refuses) goes
						// through EnterExiting. Because the spin is inactive, that drops straight
						// to END, and releasing the button then returns to WAIT_ACTIVATION.
						if (m_wheelFormation.IsFormationOnGround() &&
							m_spinSpecial.VerifyUse())
						{
							EnterCharging();
						}
						else
						{
							EnterExiting();
						}
					}
					break;

				case SpinState.CHARGING:
					if (!spinActivation || m_spinAbort || !m_wheelFormation.IsFormationOnGround())
					{
						EnterExiting();
					}
					else
					{
						// With the default 1.0 s charge at about 0.0167 s per frame, the timer
						// reaches zero after roughly 60 updates.
						m_spinChargeTimer -= dt;
						if (m_spinChargeTimer <= 0.0f)
						{
							EnterChooseDirection();
							spinChargingUI.Hide();
						}
					}
					break;

				case SpinState.CHOOSE_DIRECTION:
					// The button must stay held while the direction is picked; until the input
					// passes the threshold, this state just waits.
					if (!spinActivation || m_spinAbort)
					{
						EnterExiting();
					}
					else if (Mathf.Abs(horizontal) > horizontalThreshold)
					{
						m_spinDirection = horizontal > 0.0f ? CharacterSide.RIGHT : CharacterSide.LEFT;
						EnterSpinning();
						spinChooseDirectionUI.Hide();
					}
					break;

				case SpinState.SPINNING:
					if (m_spinAbort)
					{
						EnterExiting();
					}
					else
					{
						// StartAttack is called on every update of the spinning phase, not only
						// once.
						wheelSpinAttack.StartAttack();
						m_spinningTimer -= dt;
						if (m_spinningTimer <= 0.0f)
						{
							EnterExiting();
						}
					}
					break;

				case SpinState.EXITING:
					// Waits for the physics exit timer to run out during FixedUpdate, then ends
					// the spin.
					if (m_spinPhysics.IsExitEnd())
					{
						EnterEnd();
					}
					break;

				case SpinState.END:
					// The button must be released before a new activation is accepted, so holding
					// it does not start the spin again.
					if (!spinActivation)
					{
						EnterWaitActivation();
					}
					break;
			}
		}

		/// <summary>
		/// Forces the spin to exit, moves every blurred asset back under its slot with a zeroed
		/// local position and rotation, and subscribes OnSpinAttacked to brigade damage. Every slot
		/// index must have a character and a matching blurred asset, because both are used without
		/// checks.
		/// </summary>
		public void ResetLogic()
		{
			// brigade.Exit() is called when the brigade is denied. 
			// We need to reset all the spin state in the next frame
			// because the wheel was torn apart
			m_spinAbort = false;
			EnterExiting();

			for (int index = 0; index < m_wheelConfiguration.GetSlotCount(); ++index)
			{
				GameObject slotGameObject = m_wheelConfiguration.GetSlotByIndex(index);
				Character chara = m_wheelFormation.GetCharacterInSlot(index);
				GameObject assetChara = blurredCharaList.GetAssetById(chara.characterId);
				assetChara.transform.parent = slotGameObject.transform;
				assetChara.transform.localPosition = Vector3.zero;
				assetChara.transform.localRotation = Quaternion.identity;
			}

			m_brigade.brigadeDamageEvent.damageEvent.AddListener(OnSpinAttacked);
		}

		/// <summary>
		/// Removes the damage listener that ResetLogic adds, then exits any running spin.
		/// </summary>
		public void EndLogic()
		{
			m_brigade.brigadeDamageEvent.damageEvent.RemoveListener(OnSpinAttacked);
			EnterExiting();
		}

		/// <summary>
		/// Turns the remaining charge time into progress from 0 to 1. With a 1.0 s charge and 0.25
		/// s left, the clamp keeps 0.25 and the result is 0.75; a negative timer clamps to 0 and
		/// gives 1.
		/// </summary>
		public float GetChargingPercentate()
		{
			float maxDuration = Mathf.Clamp(m_spinChargeTimer, 0.0f, spinChargeDuration);
			return (spinChargeDuration - maxDuration) / spinChargeDuration;
		}

		public float GetSpinAngularSpeedPercentage()
		{
			return m_spinPhysics.GetSpinAngularSpeedPercentage();
		}

		public bool IsSpinActive
		{
			get
			{
				return m_spinIsActive;
			}
		}

		/// <summary>
		/// An active spin gets a timed exit with its attack, HUD and protection switched off. An
		/// inactive one goes straight to END.
		/// </summary>
		private void EnterExiting()
		{
			if (m_spinIsActive)
			{
				wheelSpinAttack.EndAttack();
				spinChargingUI.Hide();
				spinChooseDirectionUI.Hide();
				EnableProtectionModule(false);

				m_currentState = SpinState.EXITING;
				m_spinPhysics.StartExitSpin(exitingDuration);
				m_wheelSpinStateEvent.FireEvent(m_currentState);
			}
			else
			{
				EnterEnd();
			}
		}

		private void EnterEnd()
		{
			m_currentState = SpinState.END;
			m_spinIsActive = false;
			m_spinAbort = false;
			m_spinChargeTimer = 0.0f;
			m_spinningTimer = 0.0f;

			// END unblocks formation motion and restarts stamina refill, undoing the motion block
			// set in EnterCharging and the refill stop in EnterSpinning.
			m_wheelConfiguration.ExitSpin();
			m_wheelFormation.GetFormationModule().IsMotionBlocked = false;
			m_brigade.brigadeStatistics.StaminaRefillStart();

			m_wheelSpinStateEvent.FireEvent(m_currentState);
		}

		private void EnterWaitActivation()
		{
			m_currentState = SpinState.WAIT_ACTIVATION;

			m_wheelSpinStateEvent.FireEvent(m_currentState);
		}

		private void EnterCharging()
		{
			m_currentState = SpinState.CHARGING;
			m_spinIsActive = true;
			
			m_spinChargeTimer = spinChargeDuration;
			float wheelBrakeDuration = brakeChargeDurationPercentage * spinChargeDuration;
			// The physics brakes the wheel and drives the characters toward graphicsRotationSpeed
			// over the charge duration.
			m_spinPhysics.EnterSpin(wheelBrakeDuration, spinChargeDuration, graphicsRotationSpeed);

			m_wheelConfiguration.EnterSpin(spinChargeDuration);
			// Motion stays blocked until EnterEnd clears it.
			m_wheelFormation.GetFormationModule().IsMotionBlocked = true;

			spinChargingUI.Show();

			m_wheelSpinStateEvent.FireEvent(m_currentState);
		}

		private void EnterChooseDirection()
		{
			m_currentState = SpinState.CHOOSE_DIRECTION;

			spinChooseDirectionUI.Show();

			m_wheelSpinStateEvent.FireEvent(m_currentState);
		}

		private void EnterSpinning()
		{
			// We have to stop the stamina when the brigade spin and start it 
			// only when the spinning is end
			bool usingWheelSpinSpecial = m_spinSpecial.TryUse();
			m_brigade.brigadeStatistics.StaminaRefillStop();

			m_currentState = SpinState.SPINNING;
			// With the default 2.0 s, this phase lasts until Update has subtracted 2.0 s of dt,
			// unless an abort ends it sooner.
			m_spinningTimer = spinningDuration;
			
			EnableProtectionModule(true);
			// Clears the position constraint set during charging and switches the physics to
			// pushing the wheel in the chosen direction.
			m_spinPhysics.SetDirection(m_spinDirection, maxSpeed, spinAcceleration);

			m_wheelSpinStateEvent.FireEvent(m_currentState);
		}

		/// <summary>
		/// Only unparried hits during charging, direction choice or spinning cause an abort.
		/// Protection is removed at once, and the exit happens on the next Update.
		/// </summary>
		private void OnSpinAttacked(EventParameters parameters)
		{
			if (m_spinIsActive && m_currentState != SpinState.EXITING)
			{
				bool parried = parameters.GetBoolParameter(DamageEvent.PARRIED);
				if (!parried)
				{
					EnableProtectionModule(false);
					m_spinAbort = true;
				}
			}
		}

		private void EnableProtectionModule(bool enableModule)
		{
			// We add a protection module to the brigade characters. This way they won't
			// take damage from the enemies when they are spinning
			for (int index = 0; index < m_wheelFormation.GetCharacterCount(); ++index)
			{
				Character chara = m_wheelFormation.GetCharacterInSlot(index);
				chara.parryModule.EnableProtectionModule(protectionModuleId, enableModule);
			}
		}
	}
}
