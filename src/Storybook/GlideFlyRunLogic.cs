/*
 * Moves a gliding formation each physics step by pushing the body of its first character.
 * Horizontal input accelerates it toward a capped speed, and falling faster than glideSpeed is cut
 * back to glideSpeed with an impulse. VerticalStop zeroes the vertical velocity of every
 * character.
 */
using System;
using UnityEngine;

namespace Storybook
{
	[Serializable]
	public class GlideFlyRunLogic 
	{
		public float glideSpeed = 2.0f;
		public float maxHorizontalSpeed = 2.0f;
		public float maxAcceleration = 18.0f;
		private Vector2	m_impulse = new Vector2();

		public GlideFlyRunLogic () 
		{
		}

		public void FixedUpdate(float horizontal, IFormation formation)
		{
			bool pressingHorizontalAxis = Mathf.Abs (horizontal) > 0.01f;
			float refSpeedX = horizontal * maxHorizontalSpeed;

			Character character = formation.GetCharacterInSlot (0);
			Rigidbody2D rigidbody = character.RigidBody;
			// Forces are scaled by the first character's mass times the character count and are
			// applied to that one body.
			float mass = rigidbody.mass * formation.GetCharacterCount();
			Vector2 characterVelocity = rigidbody.velocity;

			// Horizontal movement
			if (pressingHorizontalAxis)
            {
				float velocityX = characterVelocity.x;
				float sign = Mathf.Sign (velocityX);
				// Caps the current speed first: with maxHorizontalSpeed 2 and a velocity x of -3,
				// the sign is -1 and the body is set to -2.
				if (sign * velocityX > maxHorizontalSpeed)
				{
					velocityX = sign * maxHorizontalSpeed;
					characterVelocity.Set (velocityX, characterVelocity.y);
					rigidbody.velocity = characterVelocity;
				}
					
				bool mustBreak = velocityX * horizontal < 0.0f;
				Vector2 force = Vector2.zero;
				// Force is applied when the input opposes the current motion and the character is
				// not touching walls on both sides, or when it is slower than horizontal times
				// maxHorizontalSpeed; otherwise a zero force is added.
				if ((!character.IsOnWallLeft || !character.IsOnWallRight) && mustBreak != false || Mathf.Abs(velocityX) < Mathf.Abs(refSpeedX))
				{
					force.Set(horizontal * maxAcceleration, 0.0f);
                }
				rigidbody.AddForce (force * mass);
			}
				
			// Vertical movement
			float velocityY = characterVelocity.y;
			if (velocityY < -glideSpeed && !formation.IsInTransition())
			{
				// Example: glideSpeed 2 and a velocity y of -5 give an upward impulse of 3 times
				// mass; no impulse is added while the formation is in transition.
				float impulse = (-glideSpeed-velocityY) * mass;
				m_impulse.Set (0.0f, impulse);
				rigidbody.AddForce (m_impulse, ForceMode2D.Impulse);
			}
		}

		public void VerticalStop(IFormation formation)
		{
			for (int i = 0; i < formation.GetCharacterCount(); ++i)
			{
				Character character = formation.GetCharacterInSlot (i);
				Vector2 velocity = Vector2.zero;
				velocity.Set
				(
					character.RigidBody.velocity.x,
					0.0f 
				);
				character.RigidBody.velocity = velocity;
			}
		}
	}
}
