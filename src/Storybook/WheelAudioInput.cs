/*
 * Drives wheel formation audio: the walk speed parameter from the wheel body's spin, falling from
 * its vertical speed, and sounds for wall jump, spin and teleport states. InitializeVariables
 * fetches the wheel formation and its body from the configuration on every call. It subscribes the
 * three listeners built in the constructor only when the formation isn't being recreated. PlayWalk
 * and IsFalling read the cached body, so InitializeVariables must have run first.
 */
using System;
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Wheel implementation of the FormationAudioInput class.
	/// </summary>
	[Serializable]
	public class WheelAudioInput : FormationAudioInput
	{
		[NonSerialized]
		private WheelFormation m_wheelFormation;

		/// <summary>
		/// Physics body of the wheel; its angular velocity feeds the walk parameter and its linear
		/// velocity the fall check.
		/// </summary>
		private Rigidbody2D m_wheelBody;

		private ListenerMethod<WheelWallJump.WallJumpState> m_wallJumpEventMethod;

		private ListenerMethod<WheelSpinLogic.SpinState> m_spinEventMethod;

		private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod;

		[Header("Skill events")]
		public ObjectId wallJump = new ObjectId("Wall jump", ObjectId.Usage.Animator);

		public ObjectId spin = new ObjectId("Spin", ObjectId.Usage.Animator);

		public ObjectId teleport = new ObjectId("Teleport", ObjectId.Usage.Animator);

		public WheelAudioInput()
		{
			m_wallJumpEventMethod = new ListenerMethod<WheelWallJump.WallJumpState>(WallJumpEvent);
			m_spinEventMethod = new ListenerMethod<WheelSpinLogic.SpinState>(SpinEvent);
			m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
		}

		public override void InitializeVariables(bool recreateFormation)
		{
			base.InitializeVariables(recreateFormation);

			// Formation and body are refreshed even on recreate, so the cached references follow
			// the current formation.
			m_wheelFormation = m_formationModule.Formation as WheelFormation;
			WheelConfiguration wheelConfiguration = m_wheelFormation.GetFormationConfiguration() as WheelConfiguration;
			m_wheelBody = wheelConfiguration.GetWheelBody();

			if(!recreateFormation)
			{
				WheelController wheelController = m_wheelFormation.GetFormationController() as WheelController;
				wheelController.wallJumpLogic.SubscribeToWheelWallJumpStateEvent(m_wallJumpEventMethod);
				wheelController.wheelSpinLogic.SubscribeToWheelSpinStateEvent(m_spinEventMethod);
				wheelController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
			}
		}

		protected override void PlayWalk()
		{
			if (m_wheelFormation.IsFormationOnGround())
			{
				// The absolute angular velocity is clamped to [0, maxWalkSpeed] and divided by it,
				// giving 0 to 1; with maxWalkSpeed 360, an angular velocity of -180 gives 0.5 and
				// -540 gives 1.
				float angularSpeed = Mathf.Clamp(Mathf.Abs(m_wheelBody.angularVelocity), 0, maxWalkSpeed);
				float walkSpeedNormalized = angularSpeed / maxWalkSpeed;
				soundComponent.SetParameter(walk, walkSpeedParameterId, walkSpeedNormalized);
			}
			else
			{
				// Off the ground the walk parameter drops to 0 whatever the wheel's spin.
				soundComponent.SetParameter(walk, walkSpeedParameterId, 0);
			}
		}

		protected override bool IsFalling()
		{
			// Either direction counts, so a fast rise reaches the threshold just as a drop does.
			if (Mathf.Abs(m_wheelBody.velocity.y) >= fallVSpeedThreshold)
			{
				return true;
			}

			return false;
		}

		private void WallJumpEvent(WheelWallJump.WallJumpState wallJumpState)
		{
			// The wall jump sound starts in the CHARGING state only.
			if(wallJumpState !=  WheelWallJump.WallJumpState.CHARGING)
			{
				return;
			}

			soundComponent.Play(wallJump);
		}

		private void SpinEvent(WheelSpinLogic.SpinState spinState)
		{
			// One spin sound event spans the whole spin: started while charging, cued when
			// spinning begins, stopped on exit; any other state leaves it alone.
			switch(spinState)
			{
				case WheelSpinLogic.SpinState.CHARGING:
					soundComponent.Play(spin);
					break;
				case WheelSpinLogic.SpinState.SPINNING:
					soundComponent.TriggerCue(spin);
					break;
				case WheelSpinLogic.SpinState.EXITING:
					soundComponent.Stop(spin);
					break;
				default:
					break;
			}
		}

		private void TeleportEvent(TeleportLogic.TeleportState teleportState)
		{
			// As in the standard formation, the teleport sound waits for POST_TELEPORT.
			if (teleportState != TeleportLogic.TeleportState.POST_TELEPORT)
			{
				return;
			}

			soundComponent.Play(teleport);
		}
	}
}
