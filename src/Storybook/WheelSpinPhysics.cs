/*
 * Applies the rigidbody forces behind the wheel spin as a state machine stepped by FixedUpdate.
 * EnterSpin starts CHARGING, which brakes the wheel body to a standstill and pushes every
 * character around it toward a target angular speed. SetDirection switches to SPINNING, which
 * pushes the wheel along the ground, or sideways while against a wall, up to a speed cap.
 * StartExitSpin switches to EXITING, which pushes the characters against their spin for a set time
 * before returning to OFF. The per-character pushes share one tangential force computed at these
 * transitions from the slot-0 character's inertia, and slot 0 is also the reference for the
 * wheel's angular velocity.
 */
using UnityEngine;

namespace Storybook
{
	public class WheelSpinPhysics
	{
		private enum SpinPhysicsState
		{
			OFF,
			CHARGING,
			SPINNING,
			EXITING
		}

		private WheelFormation m_wheelFormation = null;
		private WheelConfiguration m_wheelConfiguration = null;
		private Rigidbody2D m_wheelBody = null;

		private SpinPhysicsState m_spinPhysicsState = SpinPhysicsState.OFF;
		/// <summary>
		/// Counts down during CHARGING and decides when braking gives way to holding the wheel
		/// still.
		/// </summary>
		private float m_wheelBrakeTimer = -1.0f;
		private float m_wheelBrakeDuration = 0.0f;
		private float m_maxSpeed = 0.0f;
		private float m_acceleration = 0.0f;
		private float m_exitTimer = -1.0f;
		private float m_angularSpeed = 0.0f;
		private float m_charaInertia = 0.0f;
		private float m_totalMass = 0.0f;
		/// <summary>
		/// Either +1 or -1; it flips the linear push in ApplySpinningForce, and the constructor
		/// sets +1.
		/// </summary>
		private float m_linearAccelerationMultiplier = 0.0f;
		/// <summary>
		/// A force along each character's local y axis; TransformVector turns it into world space
		/// before it is applied, and its sign sets the spin direction.
		/// </summary>
		private Vector2 m_angularForce = Vector2.zero;
		private bool m_brakeEnabled = false;
		private bool m_overrideInitialRotation = false;
		private CharacterSide m_spinDirection = CharacterSide.LEFT;
		private CharacterSide m_initialRotation = CharacterSide.LEFT;

		/// <summary>
		/// Applied to the wheel body once braking has finished. The constructor sets
		/// FreezePositionX, and both SetDirection and StartExitSpin clear the constraints.
		/// </summary>
		private RigidbodyConstraints2D m_constraintsDuringCharge = RigidbodyConstraints2D.None;

		public WheelSpinPhysics(WheelFormation wheelFormation)
		{
			m_wheelFormation = wheelFormation;
			m_wheelConfiguration = m_wheelFormation.wheelConfiguration;
			m_wheelBody = m_wheelConfiguration.GetWheelBody();

			// Defaults are the normal linear direction, no forced initial rotation (RIGHT is
			// stored anyway), and X frozen while charging.
			InvertRotationLinearVelocity(false);
			OverrideInitialRotation(false, CharacterSide.RIGHT);
			SetConstraintsDuringCharge(RigidbodyConstraints2D.FreezePositionX);
		}

		public void InvertRotationLinearVelocity(bool invert)
		{
			m_linearAccelerationMultiplier = invert ? -1.0f : 1.0f;
		}

		public void EnterSpin(float brakeDuration, float chargeDuration, float angularSpeed)
		{
			m_spinPhysicsState = SpinPhysicsState.CHARGING;

			m_wheelBrakeTimer = brakeDuration;
			m_wheelBrakeDuration = brakeDuration;

			m_angularSpeed = angularSpeed;
			// Holds the plain radius until squared on the next line; the squared value turns the
			// cross product below into an angular speed.
			float wheelRadiusSquared = m_wheelConfiguration.GetCharaRadius();
			wheelRadiusSquared *= wheelRadiusSquared;

			Character chara = m_wheelFormation.GetCharacterInSlot(0);
			Rigidbody2D charaBody = chara.RigidBody;

			// The slot-0 character's mass times the character count, plus the wheel body's mass;
			// used for the wall counterforce in ApplySpinningForce.
			m_totalMass = charaBody.mass * m_wheelFormation.GetCharacterCount() + m_wheelBody.mass;
			m_charaInertia = charaBody.inertia ;

			Vector2 wheelToChara = charaBody.position - m_wheelBody.position;
			// Offset (0.5, 0), velocity (0, 2) and radius 0.5 give (0.5·2 − 0)/0.25 = 4,
			// counterclockwise positive.
			float charaSlotAngularSpeed = (wheelToChara.x * charaBody.velocity.y - wheelToChara.y * charaBody.velocity.x) / wheelRadiusSquared;
			
			// Only the size of the gap is kept here; SpinBrigade applies the direction later
			// through spinSign.
			float charaAngularSpeedToReach = Mathf.Abs(angularSpeed - charaSlotAngularSpeed);
			// The torque that closes the gap over the charge time, divided by the radius to give a
			// tangential force: inertia 2, gap 900, charge 1 s and radius 0.5 give 2·900/1/0.5 =
			// 3600.
			float force = m_charaInertia * charaAngularSpeedToReach / chargeDuration / m_wheelConfiguration.GetCharaRadius();
			m_angularForce.Set(0.0f, force);
		}

		public void SetDirection(CharacterSide spinDirection, float maxSpeed, float acceleration)
		{
			m_maxSpeed = maxSpeed;
			m_acceleration = acceleration;
			m_spinDirection = spinDirection;

			m_wheelBody.constraints = RigidbodyConstraints2D.None;

			m_spinPhysicsState = SpinPhysicsState.SPINNING;
		}

		public void OverrideInitialRotation(bool overrideRotation, CharacterSide initialRotation = CharacterSide.RIGHT)
		{
			m_overrideInitialRotation = overrideRotation;
			m_initialRotation = initialRotation;
		}

		public void SetConstraintsDuringCharge(RigidbodyConstraints2D chargingConstraints)
		{
			m_constraintsDuringCharge = chargingConstraints;
		}

		public void StartExitSpin(float exitDuration)
		{
			m_wheelBody.constraints = RigidbodyConstraints2D.None;

			m_exitTimer = exitDuration;
			
			m_brakeEnabled = true;

			Character bottomChara = m_wheelFormation.GetCharacterInSlot(0);
			Rigidbody2D bottomCharaBody = bottomChara.RigidBody;
			// Uses the same formula as EnterSpin, with the slot-0 angular speed at the start of
			// the exit and with exitDuration in place of the charge time.
			float lastWheelAngularSpeed = Mathf.Abs(bottomCharaBody.angularVelocity);
			float force = 0.0f;
			// A zero or near-zero exit duration leaves the force at zero; with exitDuration 0, OFF
			// is reached on the second fixed step.
			if (exitDuration > Mathf.Epsilon)
			{
				force = m_charaInertia * lastWheelAngularSpeed / exitDuration / m_wheelConfiguration.GetCharaRadius();
			}

			m_angularForce.Set(0.0f, force);

			m_spinPhysicsState = SpinPhysicsState.EXITING;
		}

		public bool IsExitEnd()
		{
			// Also true in OFF, CHARGING and SPINNING, not only after an exit.
			return m_spinPhysicsState != SpinPhysicsState.EXITING;
		}

		public float GetSpinAngularSpeedPercentage()
		{
			Character chara = m_wheelFormation.GetCharacterInSlot(0);
			Rigidbody2D charaBody = chara.RigidBody;

			// The slot-0 angular speed is clamped to the target, so the result stays in 0..1; a
			// zero target returns 0.
			float angularSpeed = Mathf.Clamp(Mathf.Abs(charaBody.angularVelocity), 0.0f, m_angularSpeed);

			if (m_angularSpeed > Mathf.Epsilon)
			{
				return angularSpeed / m_angularSpeed;
			}
			return 0.0f;
		}

		public void FixedUpdate(float dt)
		{
			switch(m_spinPhysicsState)
			{
				case SpinPhysicsState.OFF:
					break;
				case SpinPhysicsState.CHARGING:
					// Stop the wheel
					if (m_wheelBrakeTimer > dt)
					{
						float angularSpeed;
						Vector2 velocity = m_wheelBody.velocity;
						angularSpeed = velocity.magnitude / m_wheelConfiguration.GetRadius();
						angularSpeed *= Mathf.Sign(m_wheelBody.velocity.x);
						// inertia·ω/brakeDuration is the torque that removes ω over the whole
						// brake time, with ω taken from the wheel's linear speed over its radius
						// and signed by its horizontal velocity.
						m_wheelBody.AddTorque(m_wheelBody.inertia * angularSpeed / m_wheelBrakeDuration);
						m_wheelBrakeTimer -= dt;
					}
					else
					{
						Vector2 velocity = m_wheelBody.velocity;
						velocity.Set(0.0f, velocity.y);
						m_wheelBody.velocity = velocity;
						m_wheelBody.angularVelocity = 0.0f;

						m_wheelBody.constraints = m_constraintsDuringCharge;
					}

					// The characters keep being pushed during the brake; without an override, they
					// continue in the direction slot 0 already turns.
					if (m_overrideInitialRotation)
					{
						SpinBrigade(m_initialRotation);
					}
					else
					{
						SpinBrigade();
					}
					break;
				case SpinPhysicsState.SPINNING:
					ApplySpinningForce();
					SpinBrigade(m_spinDirection);
					break;
				case SpinPhysicsState.EXITING:
					// The timer is checked before it is reduced, so 0.4 s at dt 0.02 gives about
					// 20 braking steps, then one more step to reach OFF.
					if (m_exitTimer >= 0.0f)
					{
						m_exitTimer -= dt;
						BrakeBrigade();
					}
					else
					{
						EnterOff();
					}
					break;
			}
		}

		private void SpinBrigade()
		{
			Character bottomChara = m_wheelFormation.GetCharacterInSlot(0);
			Rigidbody2D bottomCharaBody = bottomChara.RigidBody;
			// A slot 0 that is turning clockwise or stopped (angular velocity ≤ 0) maps to RIGHT,
			// and a counterclockwise one maps to LEFT, matching the sign convention below.
			CharacterSide spinDirection = bottomCharaBody.angularVelocity <= 0.0f ? CharacterSide.RIGHT : CharacterSide.LEFT;

			SpinBrigade(spinDirection);
		}

		private void SpinBrigade(CharacterSide spinDirection)
		{
			// RIGHT means a negative (clockwise) target speed, and LEFT a positive one.
			float angularSpeedToReach = spinDirection == CharacterSide.RIGHT ? -m_angularSpeed : m_angularSpeed;
			float spinSign = Mathf.Sign(angularSpeedToReach);

			Character bottomChara = m_wheelFormation.GetCharacterInSlot(0);
			Rigidbody2D bottomCharaBody = bottomChara.RigidBody;
			float wheelAngularSpeed = bottomCharaBody.angularVelocity;
			int characterCount = m_wheelFormation.GetCharacterCount();
			
			for (int slotCount = 0; slotCount < characterCount; ++slotCount)
			{
				Character chara = m_wheelFormation.GetCharacterInSlot(slotCount);
				Rigidbody2D charaBody = chara.RigidBody;

				Vector2 wheelToChara = charaBody.position - m_wheelBody.position;
				float charaAngularSign = Mathf.Sign(wheelToChara.x * charaBody.velocity.y - wheelToChara.y * charaBody.velocity.x);
				// A character orbiting against the chosen sign gets its angular velocity sign set
				// to the spin sign and its linear velocity reversed.
				bool inverseRotation = (spinSign * charaAngularSign) < 0.0f;
				if (inverseRotation)
				{
					charaBody.angularVelocity = spinSign * Mathf.Abs(charaBody.angularVelocity);
					charaBody.velocity = -charaBody.velocity;
				}

				// Force is added only while the character's own angular speed is at or below the
				// target, which caps the spin near that speed.
				if (Mathf.Abs(charaBody.angularVelocity) <= m_angularSpeed)
				{
					Vector2 force = charaBody.transform.TransformVector(spinSign * m_angularForce);
					charaBody.AddForce(force);
				}
			}
		}

		private void ApplySpinningForce()
		{
			Vector2 forceDirection = Vector2.zero;
			
			Vector2 wheelVelocity = m_wheelBody.velocity;
			float squaredVelocity = wheelVelocity.sqrMagnitude;
			// At or above the speed cap the vector stays zero, so the AddForce at the end adds
			// nothing.
			if (squaredVelocity < m_maxSpeed*m_maxSpeed)
			{
				if (m_wheelFormation.IsFormationOnGround())
				{
					// On the ground the push follows the normalized sum of the two ground
					// directions, so a slope tilts it.
					forceDirection = m_acceleration * (m_wheelFormation.RightGroundDirection + m_wheelFormation.LeftGroundDirection).normalized;
				}
				else
				{
					if (m_wheelFormation.IsOnWallLeft() ||
						m_wheelFormation.IsOnWallRight())
					{
						// While against a wall in the air, vertical velocity is zeroed and gravity
						// on the total mass is countered, so the wheel keeps its height while it
						// is pushed sideways.
						wheelVelocity.Set(wheelVelocity.x, 0.0f);
						m_wheelBody.velocity = wheelVelocity;

						// Add wall normal counter force (approximation)
						m_wheelBody.AddForce(-m_totalMass * Physics2D.gravity);
					}

					forceDirection = m_acceleration * Vector2.right;
				}

				forceDirection = m_spinDirection == CharacterSide.RIGHT ? forceDirection : -forceDirection;
			}

			// Scaling by the wheel body's mass makes m_acceleration act as the acceleration of
			// that body.
			m_wheelBody.AddForce(m_linearAccelerationMultiplier * forceDirection * m_wheelBody.mass);
		}

		private void BrakeBrigade()
		{
			if (m_brakeEnabled)
			{
				Character bottomChara = m_wheelFormation.GetCharacterInSlot(0);
				Rigidbody2D bottomCharaBody = bottomChara.RigidBody;
				float charaAngularSpeed = bottomCharaBody.angularVelocity;
				// The opposite sign of the current spin, so the applied force slows it down.
				float charaSign = -Mathf.Sign(bottomCharaBody.angularVelocity);

				// The angular speed the wheel would have if it were rolling at its current linear
				// speed.
				float predictedPeripheralSpeed = Mathf.Abs(m_wheelBody.velocity.magnitude / m_wheelConfiguration.GetRadius());

				// Once slot 0 no longer spins faster than that rolling speed, braking stops for
				// the rest of the exit; only StartExitSpin enables it again.
				if (Mathf.Abs(charaAngularSpeed) > predictedPeripheralSpeed)
				{
					int characterCount = m_wheelFormation.GetCharacterCount();
					for (int spreadCharaCount = 0; spreadCharaCount < characterCount; ++spreadCharaCount)
					{
						Character spreadChara = m_wheelFormation.GetCharacterInSlot(spreadCharaCount);
						Rigidbody2D spreadCharaBody = spreadChara.RigidBody;
						Vector2 force = spreadCharaBody.transform.TransformVector(charaSign*m_angularForce);
						spreadCharaBody.AddForce(force);
					}
				}
				else
				{
					m_brakeEnabled = false;
				}
			}
		}

		private void EnterOff()
		{
			m_spinPhysicsState = SpinPhysicsState.OFF;
		}
	}
}
