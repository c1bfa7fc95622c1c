using System;
using System.Collections.Generic;

namespace Storybook
{
	/// <summary>
	/// This controller is in charge of importing into a PullPushFormation all the parameters and 
	/// CharacterControllerLogic structures to allow the PullPush formation to move
	/// </summary>
	[Serializable] // Needed to show the script in the assets inspector
	public class PullPushController : CharacterControllerWrapper, ICharacterController
	{
		public PullPushMoveLogic moveLogic = new PullPushMoveLogic();
		public PullPushDeactivationLogic deactivationLogic;

		[NonSerialized]
		private PullPushFormation m_formation = null;

		public void SetupController(IFormation formation)
		{
			m_formation = formation as PullPushFormation;
		}

		public void FixedUpdateController()
		{
			// Fall speed cap runs after movement so it limits the speed just set.
			moveLogic.FixedUpdate(Brigade.BrigadeInputManager.Horizontal, m_formation);
			maxFallSpeedLogic.FixedUpdate(m_formation);
		}

		public void UpdateController()
		{
			deactivationLogic.Update(Brigade.BrigadeInputManager.PullPushActivation, m_formation);
		}

		public void ExtractControllerState(out CharacterControllerState controllerState)
		{
			// Charge formations do not count as ground
			controllerState.jumpHasBeenReleased = true;

			// Reset the jump
			controllerState.jumpInputTimer = 0.0f;
			controllerState.canDoubleJump = false;
		}

		protected override void ResetController(ref CharacterControllerState controllerState)
		{
		}

		public void EndController(List<Character> characterList)
		{
		}
	}
}
