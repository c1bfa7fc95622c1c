/*
 * Tracks which characters hit this one and throttles hits with a short cooldown. HitBy records an
 * offender only while attackable and then blocks further hits for 0.06 seconds. FixedUpdate counts
 * that cooldown down and, once the character has stood on ground long enough with offenders
 * recorded, clears the list, the special flag and the cooldown.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Storybook
{
	public class ElevatorCannonComponent : MonoBehaviour
	{
		public Character chara;
		public enum OffendersSaveType {SAVE_DUPLICATE, DONT_SAVE_DUPLICATE } ;
		private List<Character> m_Offenders = new List<Character>();
		public string fsmEventInterruptHealthCheck = "DisableHealthCheck";
		public string fsmEventRestartHealthCheck = "EnableHealthCheck";
		public ObjectId bulletBombId = new ObjectId("EnemyBomb", ObjectId.Usage.Animator);
		public float resetOffendersCounterTimer = 0.1f;
		private bool m_IsAttackable = true;
		private bool m_SpecialStarted = false;
		private float m_NotAttackableCooldownDuration = 0.06f;
		private float m_NotAttackableTime = 0;
		private float m_ResetOffendersTimer = 0;
		
		public void ResetOffenders()
		{
			m_Offenders.Clear();
		}

		public void ResetSpecial()
		{
			m_SpecialStarted = false;
		}
		
		public int GetOffendersCount()
		{
			return m_Offenders.Count;
		}

		public bool IsAttackable()
		{
			return m_IsAttackable;
		}

		/// <summary>
		/// A hit during the cooldown is not recorded at all, and a repeat offender is recorded
		/// again only with SAVE_DUPLICATE.
		/// </summary>
		public void HitBy(Character offender, OffendersSaveType saveType)
		{
			bool found = m_Offenders.Contains(offender);

			if((found == false) || (saveType == OffendersSaveType.SAVE_DUPLICATE))
			{
				if(m_IsAttackable)
				{
					m_IsAttackable = false;
					// With a 0.02 second fixed step the cooldown lasts three steps.
					m_NotAttackableTime = m_NotAttackableCooldownDuration;
					m_Offenders.Add(offender);
				}
			}
		}

		public void SetSpecialStarted()
		{
			m_SpecialStarted = true;
		}

		public bool IsSpecialStarted()
		{
			return m_SpecialStarted;
		}
		
		private void FixedUpdate()
		{
			bool isGrounded = chara.IsOnGround;
			
			if(m_Offenders.Count != 0)
			{
				if(isGrounded)
				{
					// The reset timer runs only while grounded with offenders and is not rewound
					// when airborne, so grounded time adds up across jumps: with 0.1 and a 0.02
					// step, five grounded steps clear the list.
					m_ResetOffendersTimer -= Time.fixedDeltaTime;
					if (m_ResetOffendersTimer <= 0)
					{
						m_Offenders.Clear();
						m_ResetOffendersTimer = resetOffendersCounterTimer;
						m_IsAttackable = true;
						m_SpecialStarted = false;
					}
				}
			}
			
			if (!m_IsAttackable)
			{
				m_NotAttackableTime -= Time.fixedDeltaTime;
				
				if (m_NotAttackableTime <= 0)
				{
					m_IsAttackable = true;
				}
			}
		}
		
		private void OnEnable()
		{
			// Re-enabling starts with a full reset timer, no offenders and no special.
			m_ResetOffendersTimer = resetOffendersCounterTimer;
			ResetSpecial();
			ResetOffenders();
		}
	}
}
