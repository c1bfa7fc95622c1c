/*
 * Forwards a formation's lifecycle to a single SkillGameLogic: setup passes it the formation, each
 * frame's Update feeds it the Interaction input, and reset and end call its matching methods.
 * Fixed updates do nothing, and the extracted state always marks the jump released, with a zeroed
 * jump timer and no double jump.
 */
using System;
using System.Collections.Generic;

namespace Storybook
{
	[Serializable] // Needed to show the script in the assets inspector
	public class PyramidController : CharacterControllerWrapper, ICharacterController
	{
		public SkillGameLogic skillGameLogic;

		public void SetupController(IFormation formation)
		{
			skillGameLogic.SetupSkillGameLogic(formation);
		}

		public void FixedUpdateController()
		{

		}

		public void UpdateController()
		{
			skillGameLogic.Update(Brigade.BrigadeInputManager.Interaction);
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
			skillGameLogic.ResetLogic();
		}

		public void EndController(List<Character> characterList)
		{
			skillGameLogic.EndLogic();
		}
	}
}
