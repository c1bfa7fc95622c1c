/*
 * Keeps the characters after the hang character in a chain while the ring moves vertically. On
 * each physics step with the hang joint on, it estimates the ring's vertical speed from the hang
 * character's change in position. Above 0.1 in either direction, it pulls each following character
 * toward a point at its configured rest distance from the previous character, smoothed by a factor
 * chosen by direction. Going down, characters from minCharaIndexToApplyReduction onward have the
 * horizontal part of that offset reduced, which brings them closer to vertical.
 */
using System;
using UnityEngine;

namespace Storybook
{
	//Handle the movement of the ring followers during the going up and down phase
	[Serializable]
	public class HangRingFollower
	{
		[Header("Going down rotation parameters")]
		[Tooltip("Min value, (the factor is linear interpolated between min and max in fuction of the chara index, 1 min, \"count\" max), that is applied to the X coordinate of the vector between a characher and his follower to reduce the angle wiht the vertical axis when going down")]
		[Range(0.0f, 1.0f)]
		public float rotationReductionMin = 0.02f;
		[Tooltip("Max value, (the factor is linear interpolated between min and max in fuction of the chara index, 1 min, \"count\" max), that is applied to the X coordinate of the vector between a characher and his follower to reduce the angle wiht the vertical axis when going down")]
		[Range(0.0f, 1.0f)]
		public float rotationReductionMax = 0.1f;
		[Tooltip("Index of the chara from which the rotation reduction will be applied when going down")]
		public int minCharaIndexToApplyReduction = 3;

		[Header("Position parameters")]
		[Tooltip("Smooting position factor when ring is going up (0 keeps old position, 1 full re-computed position)")]
		public float goingUpPositionFactor = 0.9f;
		[Tooltip("Smooting position factor when ring is going down (0 keeps old position, 1 full re-computed position)")]
		public float goingDownPositionFactor = 1.0f;

		/// <summary>
		/// False until a first position is sampled after construction or ResetLogic, so that step
		/// reports zero speed.
		/// </summary>
		private bool		m_prevPositionIsValid;
		private float		m_prevRingVerticalPosition;
		private float		m_ringVerticalSpeed;

		public HangRingFollower ()
		{
		}
		public void FixedUpdate(HangFormation formation)
		{
			HangConfiguration hangConfiguration = formation.hangConfiguration;
			if (hangConfiguration.IsJointEnabled ())
			{
				Rigidbody2D hangCharaRigidBody = hangConfiguration.GetHangCharaRigidBody ();

				float ringVerticalPosition = hangCharaRigidBody.position.y;

				// Speed is the change in position over one fixed step: moving 0.02 in a 0.02 s
				// step gives 1, well above the 0.1 threshold.
				m_ringVerticalSpeed = m_prevPositionIsValid ? (ringVerticalPosition - m_prevRingVerticalPosition) / Time.fixedDeltaTime : 0.0f;
				m_prevRingVerticalPosition = ringVerticalPosition;
				m_prevPositionIsValid = true;

				bool logicIsActive = Mathf.Abs (m_ringVerticalSpeed) > 0.1f;

				if (logicIsActive)
				{
					float factor = m_ringVerticalSpeed > 0.0f ? goingUpPositionFactor : goingDownPositionFactor;

					for (int i = 1; i < formation.GetCharacterCount (); ++i)
					{
						// Rest distance between this character and the previous one, taken from
						// the configuration's stored positions rather than from the current
						// bodies.
						float distanceRef = (hangConfiguration.GetPositionCharaData(i-1).position - hangConfiguration.GetPositionCharaData(i).position).magnitude;

						Character prevChara = formation.GetCharacterInSlot (i - 1);
						Rigidbody2D prevRigidBody = prevChara.RigidBody;
						Character chara = formation.GetCharacterInSlot (i);
						Rigidbody2D charaRigidBody = chara.RigidBody;
						Vector2 vectorToMiddle = prevRigidBody.position - charaRigidBody.position;
						if (m_ringVerticalSpeed < 0.0f && i >= minCharaIndexToApplyReduction)
						{
							// Example with 6 characters at i = 3: elemPos = 2 / 4 = 0.5, the lerp
							// gives 0.06 with the defaults, so the x part is scaled by 0.94.
							float elemPos = (float)(i-1) /(formation.GetCharacterCount() - 2);
							float lerpFactor = Mathf.Lerp (rotationReductionMin, rotationReductionMax, elemPos);
							float reducingFactor = 1.0f - lerpFactor;
							vectorToMiddle.Set (vectorToMiddle.x * reducingFactor, vectorToMiddle.y);
						}
						vectorToMiddle = vectorToMiddle.normalized * distanceRef;

						// The target lies at the rest distance from the previous character along
						// the current direction; a factor of 1 snaps to it, and 0.9 moves 90
						// percent of the way.
						Vector2 targetPos = prevRigidBody.position - vectorToMiddle;
						charaRigidBody.position = Vector2.Lerp (charaRigidBody.position, targetPos, factor);
					}
				}
			}
		}
		public void ResetLogic()
		{
			// The next step measures no speed and only records the position.
			m_prevPositionIsValid = false;
		}
	}
}
