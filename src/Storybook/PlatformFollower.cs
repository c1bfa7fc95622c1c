/*
 * Keeps characters standing over a moving body in step with its vertical motion while a brigade
 * formation is inside this component's trigger box. Start records the body's position and disables
 * the component. OnTriggerEnter2D enables it and stores the brigade when a FormationReference
 * enters, and OnTriggerExit2D disables it again, so FixedUpdate runs only while the formation
 * overlaps the box. Each physics step, FixedUpdate takes the body's velocity and applies a
 * vertical impulse to every qualifying character. Pull/push objects that enter the box are
 * parented to this transform and unparented when they leave.
 */
using UnityEngine;
using Rewired;
using System.Linq;

namespace Storybook
{
	[RequireComponent(typeof(BoxCollider2D))]
	class PlatformFollower : MonoBehaviour
	{
		/// <summary>
		/// Falls back to this object's own Rigidbody2D when left empty in the inspector.
		/// </summary>
		public Rigidbody2D bodyToFollow;
		[Tooltip("Multiplier of the chara body drag for the gravity correction")]
		public float dragMultiplier = 1f;

		/// <summary>
		/// Set only in OnTriggerEnter2D, which is also what enables FixedUpdate, so it is assigned
		/// before FixedUpdate reads it.
		/// </summary>
		private Brigade m_brigade = null;
		private BoxCollider2D m_boxCollider2D = null;
		private VelocityFromRB m_velocityFromRB = null;
		/// <summary>
		/// Last sampled body position, used for the finite-difference velocity when no
		/// VelocityFromRB is present.
		/// </summary>
		private Vector2 m_prevPosition = Vector2.zero;

		void Start()
		{
			if (bodyToFollow == null)
			{
				bodyToFollow = GetComponent<Rigidbody2D>();
			}

			m_velocityFromRB = bodyToFollow.GetComponent<VelocityFromRB>();
			m_boxCollider2D = GetComponent<BoxCollider2D>();

			// Seeding here keeps the first finite-difference sample from measuring the distance
			// from the origin.
			m_prevPosition = bodyToFollow.position;
			enabled = false;
		}

		void FixedUpdate()
		{
			Vector2 velocity = Vector2.zero;

			if (m_velocityFromRB != null)
			{
				velocity = m_velocityFromRB.GetVelocity();
			}
			else
			{
				// calculate vertical speed
				velocity = (bodyToFollow.position - m_prevPosition) / Time.fixedDeltaTime;
				// This update happens before the jump early-return below, so the next sample
				// always spans exactly one physics step.
				m_prevPosition = bodyToFollow.position;
			}

			// While jump input is active, no character is pulled along, so a jump off the platform
			// is not cancelled.
			if (Brigade.BrigadeInputManager.Jump > Mathf.Epsilon)
			{
				return;
			}

			FormationManager formationManager = m_brigade.GetFormationManager();
			IFormation activeFormation = formationManager.GetActiveFormation();

			// Nothing happens when the body has no vertical speed or the wheel formation is
			// active.
			if (Mathf.Abs(velocity.y) > Mathf.Epsilon && activeFormation.GetFormationID() != WheelFormation.WHEEL_FORMATION_ID)
			{
				bool isBodyGoingUp = velocity.y > 0f;

				// Gives the box centre and half extents in world space. TransformVector applies
				// this transform's rotation and scale to the collider offset and size.
				Vector2 pos = transform.position + transform.TransformVector(m_boxCollider2D.offset);
				Vector2 halfSize = transform.TransformVector(m_boxCollider2D.size) * 0.5f;

				float xMin = pos.x - halfSize.x;
				float xMax = pos.x + halfSize.x;
				float yMax = pos.y + halfSize.y;

				// Column and standard count only once the formation has reached its target shape.
				bool isColumn = activeFormation.GetFormationID() == ColumnFormation.COLUMN_FORMATION_ID && activeFormation.IsInTargetShape();
				bool isStandard = activeFormation.GetFormationID() == StandardFormation.STANDARD_FORMATION_ID && activeFormation.IsInTargetShape();

				Character firstCharacter = activeFormation.GetCharacterInSlot(0);
				Vector2 firstCharacterPos = firstCharacter.transform.position;

				// Slot 0 decides for the whole column. With a box spanning x 4 to 6, a leader at x
				// 5 makes every column member follow, even one at x 8.
				bool isFirstCharacterIn = firstCharacterPos.x <= xMax && firstCharacterPos.x >= xMin;

				// Don't change speed if character is not in the platform (at his x-position)
				for (int i = 0; i < activeFormation.GetCharacterCount(); i++)
				{
					Character character = activeFormation.GetCharacterInSlot(i);
					Vector2 charPos = character.transform.position;
					bool isCharIn = charPos.x <= xMax && charPos.x >= xMin;

					// In a column, all members follow if the leader is over the box. Otherwise
					// each character is tested at its own x.
					if ((isColumn && isFirstCharacterIn) || (!isColumn && isCharIn))
					{
						Rigidbody2D charRB = character.RigidBody;
						Vector2 charVelocity = charRB.velocity;
						Vector2 targetVelocity = velocity;

						// Don't change speed if character is above platform (when platform is moving up)
						if (isBodyGoingUp)
						{
							if (charPos.y < yMax || isColumn || isStandard)
							{
								// A rising character keeps the faster of the two upward speeds:
								// platform 2 and character 3 gives 3. A falling character keeps
								// its own speed: -1 stays -1.
								if (charVelocity.y >= 0f)
								{
									targetVelocity.Set(targetVelocity.x, Mathf.Max(velocity.y, charVelocity.y));
								}
								else
								{
									targetVelocity.Set(targetVelocity.x, charVelocity.y);
								}
							}
						}
						else
						{
							// If not going up, need to follow platform speed at least (no minimum for y)
							targetVelocity.Set(targetVelocity.x, Mathf.Min(velocity.y, charVelocity.y));
						}

						// Fraction of a step's gravity to cancel, clamped at 0. With
						// dragMultiplier 1, drag 2 and a step of 0.02, this gives 1 - 0.04 = 0.96.
						float drag = Mathf.Max(1f - dragMultiplier * charRB.drag * Time.fixedDeltaTime, 0f);
						Vector2 dragForce = Physics2D.gravity * Time.fixedDeltaTime * drag;

						// Subtracting the gravity step cancels in advance what the physics step
						// adds. With gravity -9.81 and the 0.96 above, that adds about 0.188 to
						// the needed change, so the body ends near targetVelocity.
						Vector2 deltaVelocity = targetVelocity - dragForce - charVelocity;
						deltaVelocity.Set(0f, deltaVelocity.y);

						// An impulse of mass times deltaVelocity changes velocity by exactly
						// deltaVelocity. Since x was zeroed, only vertical speed is affected.
						charRB.AddForce(deltaVelocity * charRB.mass, ForceMode2D.Impulse);
					}

				}
			}
		}

		private void OnTriggerEnter2D(Collider2D collision)
		{
			FormationReference formationReference = collision.GetComponent<FormationReference>();
			if (formationReference != null)
			{
				m_brigade = formationReference.GetBrigade();
				// Resampling on entry keeps the first velocity sample from covering the time the
				// component was disabled.
				m_prevPosition = bodyToFollow.position;
				enabled = true;
			}
			else
			{
				PullPushObjReference pullPushObjReference = collision.GetComponent<PullPushObjReference>();
				if (pullPushObjReference != null)
				{
					PullPushObj pullPushObj = pullPushObjReference.pullPushObj;
					pullPushObj.SetPullPushParent(transform);
				}
			}
		}

		private void OnTriggerExit2D(Collider2D collision)
		{
			FormationReference formationReference = collision.GetComponent<FormationReference>();
			if (formationReference != null)
			{
				enabled = false;
			}
			else
			{
				PullPushObjReference pullPushObjReference = collision.GetComponent<PullPushObjReference>();
				if (pullPushObjReference != null)
				{
					PullPushObj pullPushObj = pullPushObjReference.pullPushObj;
					pullPushObj.SetPullPushParent(null);
				}
			}
		}
	}
}
