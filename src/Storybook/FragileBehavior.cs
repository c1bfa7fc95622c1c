/*
 * Drives a fragile platform: its box collider acts as a trigger while occluded or when requested,
 * and any 2D trigger entry sends SHAKE to the assigned PlayMaker FSM.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
    public class FragileBehavior : PlatformBehavior
	{
		private static string SHAKE_EVENT = "SHAKE";

		private bool m_enableTrigger;
		private bool m_occluded;

		public PlayMakerFSM FSM;
		public BoxCollider2D Collider;

		public FragileBehavior()
		{
		}

		public override void ManageTrigger(bool enable)
		{
			m_enableTrigger = enable;
			// Occlusion wins here; the requested value is still stored so SetOccluded can put it
			// back once occlusion ends.
			Collider.isTrigger = m_occluded ? true : m_enableTrigger;
		}

		public override void SetOccluded(bool occluded)
		{
			m_occluded = occluded;
			if ( !m_occluded )
			{
				Collider.isTrigger = m_enableTrigger;
			}
			else
			{
				Collider.isTrigger = true;
			}
		}

		private void OnTriggerEnter2D(Collider2D collision)
		{
			FSM.SendEvent(SHAKE_EVENT);
		}
	}
}
