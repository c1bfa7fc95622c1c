/*
 * Handles jumping off a hang and the double jumps after it, once per physics step. A press while
 * the hang joint is on releases the joint, refills the double jump counter and launches every
 * character, scaled along the chain by jumpVerticalAid. A press in the air spends one double jump
 * if the special allows it. Holding the input for up to inputTime keeps setting the vertical
 * speed, and the input must be released between jumps.
 */
using System;
using UnityEngine;

namespace Storybook
{
	[Serializable]
	public class HangJumpLogic 
	{
		[Header("DoubleJump")]
		public ObjectId doubleJumpSpecialId = new ObjectId("DoubleJump special id", ObjectId.Usage.Animator);
		public AnimationCurve jumpVerticalAid;
		public float jumpSpeed;
		public float inputTime = 0.2f;
		/// <summary>
		/// Double jumps granted after each release from the hang; zero also keeps the special off
		/// the formation.
		/// </summary>
		public int doubleJumpAvailable;

		private bool m_jumpHasBeenReleased	= true;
		private int m_doubleJumpCounter;
		private float m_inputTimer;
		/// <summary>
		/// Curve step between consecutive characters, computed when leaving the hang.
		/// </summary>
		private float m_distanceFactor;

		private ISpecial m_doubleJumpSpecial;

		public HangJumpLogic ()
		{
		}

		public void ResetLogic(IFormation formation)
		{
			m_jumpHasBeenReleased = true;
			m_inputTimer = 0.0f;
			m_doubleJumpCounter = 0;
		}

		public void SetupJumpLogic(IFormation formation)
		{
			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null)
			{
				m_doubleJumpSpecial = specialManager.GetSpecialById (doubleJumpSpecialId);
			}


			if (doubleJumpAvailable > 0)
			{
				formation.AddSpecial (doubleJumpSpecialId);
			}
		}

		public void FixedUpdate(float jumpInput, HangFormation formation)
		{
			float speed = 0.0f;

			// Hold window: while the timer runs and the input stays above 0, speed is applied
			// again each step; letting go ends the window at once.
			if (m_inputTimer > 0.0f)
			{
				if (jumpInput > 0.0f)
				{
					m_inputTimer -= Time.fixedDeltaTime;
					speed = jumpInput * jumpSpeed;
				}
				else
				{
					m_inputTimer = 0.0f;
				}
			}

			bool doubleJumpTriggered = false;

			if (m_jumpHasBeenReleased && m_inputTimer <= 0.0f && jumpInput > 0.0f)
			{
				bool doJump = false;

				if (formation.hangConfiguration.IsJointEnabled ())
				{
					formation.hangConfiguration.DisableHangJoint ();

					m_doubleJumpCounter = doubleJumpAvailable;
					int charCount = formation.GetCharacterCount ();
					Rigidbody2D rigidBodyHangChar = formation.hangConfiguration.GetHangCharaRigidBody ();
					Rigidbody2D lastCharaRigidBody = formation.hangConfiguration.GetLastCharaRigidBody ();
					// Example: 4 characters, charaHeightGap 0.5 and a horizontal gap of 1 between
					// the last and the hang character give 1 / 2 = 0.5, then 0.125 after the next
					// division, so characters 0 to 3 sample the curve at 0, 0.125, 0.25 and 0.375.
					m_distanceFactor = Mathf.Abs (lastCharaRigidBody.position.x - rigidBodyHangChar.position.x) / (charCount * formation.hangConfiguration.charaHeightGap);
					m_distanceFactor /= charCount;

					doJump = true;
				}
				else if (canUseDoubleJump())
				{
					// The counter drops only when TryUse succeeded.
					--m_doubleJumpCounter;
					doubleJumpTriggered = true;
					doJump = true;
				}

				if (doJump)
				{
					FormationModule module = formation.GetFormationModule ();
					module.IsJumpTriggered = true;

					speed = jumpInput * jumpSpeed;
					m_inputTimer = inputTime;
					m_jumpHasBeenReleased = false;
				}
			}

			if (doubleJumpTriggered)
			{
				FormationModule module = formation.GetFormationModule ();
				module.IsDoubleJumpTriggered = true;
			}

			if (speed > 0.0f)
			{
				int charCount = formation.GetCharacterCount ();
				for (int i = 0; i < charCount; ++i)
				{
					Character character = formation.GetCharacterInSlot (i);
					Rigidbody2D characterRigidBody = character.RigidBody;
					Vector2 velocity = characterRigidBody.velocity;
					float secondarySpeed = speed;

					// A double jump gives all characters the same speed; leaving the hang and
					// every later hold step scale the speed per character by the curve.
					if (!doubleJumpTriggered)
					{
						float elemPos = m_distanceFactor * i;
						float downImpulseFactor = jumpVerticalAid.Evaluate (elemPos);
						secondarySpeed = downImpulseFactor * speed;
					}

					// Vertical velocity is overwritten rather than added to, so any earlier
					// falling speed is discarded.
					velocity.y = secondarySpeed;
					characterRigidBody.velocity = velocity;
				}
			}

			// Recomputed every step, so a held input cannot trigger a second jump.
			m_jumpHasBeenReleased = jumpInput <= 0.0f;
		}

		private bool canUseDoubleJump()
		{
			if (m_doubleJumpCounter > 0 && m_doubleJumpSpecial != null)
			{
				return m_doubleJumpSpecial.TryUse ();
			}
			else
			{
				return false;
			}
		}
	}
}
