/*
 * Turns standard formation skill events into sound playback and decides whether any character in
 * the formation is falling. InitializeVariables keeps the standard module and, unless the
 * formation is being recreated, subscribes the three listeners built in the constructor to the
 * controller's testudo, teleport and bersekerActivation logics. Each listener plays its own sound
 * event, the first two on a single state only.
 */
using UnityEngine;
using System;

namespace Storybook
{
	/// <summary>
	/// Standard implementation of the FormationAudioInput class.
	/// </summary>
	[Serializable]
	public class StandardAudioInput : FormationAudioInput
	{
		private StandardModule m_standardModule;

		private ListenerMethod<TestudoLogic.TestudoState> m_testudoStateEventMethod;

		private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod;

		private ListenerMethod m_bersekerEventMethod;

		[Header("Skill events")]
		public ObjectId testudo = new ObjectId("Testudo", ObjectId.Usage.Animator);

		public ObjectId teleport = new ObjectId("Teleport", ObjectId.Usage.Animator);

		public ObjectId berseker = new ObjectId("Berseker", ObjectId.Usage.Animator);

		public StandardAudioInput()
		{
			m_testudoStateEventMethod = new ListenerMethod<TestudoLogic.TestudoState>(TestudoStateEvent);
			m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
			m_bersekerEventMethod = new ListenerMethod(BersekerEvent);
		}

		public override void InitializeVariables(bool recreateFormation)
		{
			base.InitializeVariables(recreateFormation);

			m_standardModule = m_formationModule as StandardModule;

			if(!recreateFormation)
			{
				StandardController standardController = m_formationModule.Formation.GetFormationController() as StandardController;
				standardController.testudoLogic.SubscribeToTestudoStateEvent(m_testudoStateEventMethod);
				standardController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
				standardController.bersekerActivationLogic.SubscribeToBersekerEvent(m_bersekerEventMethod);
			}
		}

		/// <summary>
		/// Scans the slots in order and reports falling as soon as one vertical speed reaches
		/// fallVSpeedThreshold in either direction; with no characters it returns false.
		/// </summary>
		protected override bool IsFalling()
		{
			StandardFormation standardFormation = m_standardModule.StandardFormation;
			int characterCount = standardFormation.GetCharacterCount();
			int baseCharaCount = m_standardModule.GetBaseCharaCount();

			for (int i = 0; i < characterCount; i++)
			{
				// Slots from baseCharaCount on hold clones, measured through the character at i -
				// baseCharaCount; with a base count of 3 and 5 characters, slot 3 reads slot 0 and
				// slot 4 reads slot 1.
				bool isClone = i >= baseCharaCount;
				Character character = standardFormation.GetCharacterInSlot(i);

				if (isClone)
				{
					int originalIndex = i - baseCharaCount;
					character = standardFormation.GetCharacterInSlot(originalIndex);
				}
				
				// On the ground the vertical speed relative to the ground is read instead of the
				// rigidbody's own velocity.
				float characterVelocityY = character.IsOnGround ? character.GroundRelativeSpeed.y : character.RigidBody.velocity.y;

				if (Mathf.Abs(characterVelocityY) >= fallVSpeedThreshold)
				{
					return true;
				}
			}

			return false;
		}

		private void TestudoStateEvent(TestudoLogic.TestudoState testudoState)
		{
			// Only PROTECTION plays the testudo sound; every other state is ignored.
			if(testudoState == TestudoLogic.TestudoState.PROTECTION)
			{
				soundComponent.Play(testudo);
			}
		}

		private void TeleportEvent(TeleportLogic.TeleportState teleportState)
		{
			// The sound plays once the teleport reaches POST_TELEPORT; earlier states return
			// silently.
			if(teleportState !=  TeleportLogic.TeleportState.POST_TELEPORT)
			{
				return;
			}

			soundComponent.Play(teleport);
		}

		private void BersekerEvent()
		{
			soundComponent.Play(berseker);
		}
	}
}
