/*
 * Applies horizontal input to a hanging formation. With the hang joint on, it pushes every
 * character along the hang character's rotated x axis, but only within angleThreshold and when the
 * push passes the brackingZone check. With the joint off, it steers each character in the air
 * toward maxOnAirSpeed.
 */
using System;
using UnityEngine;

namespace Storybook
{
	[Serializable]
	public class HangSwingLogic 
	{
		/// <summary>
		/// Sampled at each character's slot index to scale that character's push.
		/// </summary>
		public AnimationCurve accelerationCurve;
		public float maxAcceleration = 110.0f;
		public float angleThreshold = 30.0f;
		public float brackingZone = 5.0f;
		public float maxOnAirSpeed = 4.0f;
		public float onAirSpeedMultiplier = 0.8f;
		private Vector2 m_force = new Vector2();

		public HangSwingLogic()
		{
		}

		public void FixedUpdate(float horizontal, HangFormation formation)
		{
			if (formation.hangConfiguration.IsJointEnabled())
			{
				Rigidbody2D hangCharaRigidBody = formation.hangConfiguration.GetHangCharaRigidBody();
				float rotation = hangCharaRigidBody.rotation;
				float angleRad = Mathf.Deg2Rad * rotation;

				float rotAngle = hangCharaRigidBody.rotation;

				// True when pushing right while the rotation is below brackingZone, or left while
				// it is above the negative of it, so input toward a side already past that zone
				// adds no force.
				bool toBreak = (horizontal > 0.0f && rotation < brackingZone) || (horizontal < 0.0f && rotation > -brackingZone);

				if (Mathf.Abs(rotAngle) < angleThreshold)
				{
					if (toBreak)
					{
						for (int i = 0; i < formation.GetCharacterCount(); ++i)
						{
							Character character = formation.GetCharacterInSlot(i);
							Rigidbody2D rigidBody = character.RigidBody;

							float incrementalSpeed = accelerationCurve.Evaluate((float) i);

							m_force.Set(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
							// Example: rotation 0, horizontal 1, a curve value of 0.5 and a hang
							// mass of 1 give a force of 55 along x with the default
							// maxAcceleration; the hang character's mass is used for every
							// character.
							m_force *= horizontal * maxAcceleration * incrementalSpeed * hangCharaRigidBody.mass;

							rigidBody.AddForce (m_force);
						}
					}
				}
			}
			else
			{
				int charCount = formation.GetCharacterCount();
				float refSpeedX = horizontal * maxOnAirSpeed;
				for (int i = 0; i < charCount; ++i) 
				{
					Character character = formation.GetCharacterInSlot(i);
					Rigidbody2D rigidbody = character.RigidBody;
					Vector2 characterVelocity = rigidbody.velocity;
					bool mustBreak = characterVelocity.x * horizontal < 0.0f;
					Vector2 velocity = characterVelocity;
					Vector2 force = Vector2.zero;
					velocity.x = refSpeedX;

					// With the defaults, 0.8 times 110 gives 88 per unit of each body's mass,
					// applied when reversing or when slower than horizontal times maxOnAirSpeed.
					if ((mustBreak || Mathf.Abs(characterVelocity.x) < Mathf.Abs(velocity.x)))
					{
						force.Set(horizontal * onAirSpeedMultiplier * maxAcceleration, 0.0f);
					}

					rigidbody.AddForce(force * rigidbody.mass);
				}
			}
		}
	}
}
