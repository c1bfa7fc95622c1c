/*
 * Adds column-formation sounds on top of the shared formation audio: a teleport sound once a
 * teleport reaches its post-teleport state, a berserker sound on activation, and a landing check
 * that only looks at the character in slot 0. The skill listeners are subscribed on the
 * formation's controller only on a first initialization, not when the formation is recreated.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class ColumnAudioInput : FormationAudioInput
	{
		/// <summary>
		/// Created in the constructor so these instances already exist when InitializeVariables
		/// subscribes them.
		/// </summary>
		ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod = null;
		ListenerMethod m_bersekerEventMethod = null;

		[Header ("Skill events")]
		public ObjectId teleport = new ObjectId ("Teleport", ObjectId.Usage.Animator);
		public ObjectId berseker = new ObjectId ("Berseker", ObjectId.Usage.Animator);

		public ColumnAudioInput()
		{
			m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
			m_bersekerEventMethod = new ListenerMethod (BersekerEvent);
		}

		public override void InitializeVariables (bool recreateFormation)
		{
			base.InitializeVariables (recreateFormation);
			// When the formation is recreated the subscriptions are skipped, so the listeners are
			// not registered a second time.
			if(recreateFormation == false)
			{
				ColumnController columnController = m_formationModule.Formation.GetFormationController () as ColumnController;
				columnController.teleportLogic.SubscribeToTeleportEvent (m_teleportEventMethod);
				columnController.bersekerActivationLogic.SubscribeToBersekerEvent (m_bersekerEventMethod);
			}
		}

		protected override bool IsFalling ()
		{
			Character mainChara = m_formationModule.Formation.GetCharacterInSlot (0);
			// A grounded character reports its speed relative to the ground, and an airborne one
			// its rigidbody velocity. For example, with a threshold of 0.1 a y speed of -0.3 still
			// counts as falling, so the landing sound waits.
			Vector2 charaSpeed = (mainChara.IsOnGround) ? mainChara.GroundRelativeSpeed : mainChara.RigidBody.velocity;

			if (Mathf.Abs (charaSpeed.y) >= fallVSpeedThreshold)
			{
				return true;
			}
			else
			{
				return false;
			}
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
