/*
 * Adds line-formation sounds on top of the shared formation audio: a teleport sound after a
 * teleport completes, a berserker sound on activation, and a landing check that covers every
 * character in the line. The skill listeners are subscribed on the formation's controller only on
 * a first initialization, not when the formation is recreated.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class LineAudioInput : FormationAudioInput
	{
		ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod = null;
		ListenerMethod m_bersekerEventMethod = null;

		[Header ("Skill events")]
		public ObjectId teleport = new ObjectId ("Teleport", ObjectId.Usage.Animator);
		public ObjectId berseker = new ObjectId ("Berseker", ObjectId.Usage.Animator);

		public LineAudioInput()
		{
			m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
			m_bersekerEventMethod = new ListenerMethod (BersekerEvent);
		}

		public override void InitializeVariables (bool recreateFormation)
		{
			base.InitializeVariables (recreateFormation);
			// When the formation is recreated the subscriptions are skipped, so the listeners are
			// not registered twice.
			if(recreateFormation == false)
			{
				LineController lineController = m_formationModule.Formation.GetFormationController () as LineController;
				lineController.teleportLogic.SubscribeToTeleportEvent (m_teleportEventMethod);
				lineController.bersekerActivationLogic.SubscribeToBersekerEvent (m_bersekerEventMethod);
			}
		}

		/// <summary>
		/// The formation counts as falling as soon as any slot's vertical speed reaches the
		/// threshold, so the landing sound waits until every character has settled. For example,
		/// with a threshold of 0.1 and y speeds of 0, -0.05 and 0.3, the loop returns true at the
		/// third slot.
		/// </summary>
		protected override bool IsFalling ()
		{
			int characterCount = m_formationModule.Formation.GetCharacterCount ();
			for (int i = 0; i < characterCount; i++)
			{
				Character mainChara = m_formationModule.Formation.GetCharacterInSlot (i);
				Vector2 charaSpeed = (mainChara.IsOnGround) ? mainChara.GroundRelativeSpeed : mainChara.RigidBody.velocity;

				if (Mathf.Abs (charaSpeed.y) >= fallVSpeedThreshold)
				{
					return true;
				}
			}

			return false;
		}

		private void TeleportEvent(TeleportLogic.TeleportState teleportState)
		{
			if (teleportState == TeleportLogic.TeleportState.POST_TELEPORT)
			{
				soundComponent.Play (teleport);
			}
		}

		private void BersekerEvent()
		{
			soundComponent.Play (berseker);
		}
	}
}
