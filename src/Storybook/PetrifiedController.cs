using System;

namespace Storybook
{
	/// <summary>
	/// This controller is in charge of importing into a PetrifiedFormation all the parameters and 
	/// CharacterControllerLogic structures to allow the Petrified formation to move
	/// </summary>
	[Serializable] // Needed to show the script in the assets inspector
	public class PetrifiedController : CharacterControllerWrapper, ICharacterController
	{
		public JumpLogic jumpLogic = new JumpLogic();

		public float centralJumpAid;

		[NonSerialized]
		private PetrifiedFormation m_petrifiedFormation = null;

		[NonSerialized]
		private FormationModule m_formationModule = null;

		public void SetupController(IFormation formation)
		{
			m_petrifiedFormation = formation as PetrifiedFormation;
			m_formationModule = formation.GetFormationModule();
			ConfigureJumpAid();
			jumpLogic.SetupJumpLogic(m_petrifiedFormation);
		}

		public void FixedUpdateController()
		{
			if (!m_formationModule.IsMotionBlocked)
			{
				// Jump input is always 0, so this formation never jumps on input; the jump logic
				// still runs while motion is not blocked.
				jumpLogic.FixedUpdate(0.0f, m_petrifiedFormation);
			}

			// The fall speed cap applies even while motion is blocked.
			maxFallSpeedLogic.FixedUpdate(m_petrifiedFormation);
		}

		public void UpdateController()
		{ }

		public void ExtractControllerState(out CharacterControllerState controllerState)
		{
			jumpLogic.SaveState(out controllerState);
		}

		private void ConfigureJumpAid()
		{
			int chargeCount = m_petrifiedFormation.GetCharacterCount();
			if (chargeCount > 0)
			{
				// Aid goes to indices 1 through lastCentral−1 and firstCentral through count−2;
				// lastCentral, lastCentral+1 and the last index keep the default. E.g. 8 charas
				// with base count 4: indices 1, 2, 5, 6.
				int bottomChara = 1; // the first chara is an invisible platform and should not be counted by the jump logic
				int lastCentralChara = m_petrifiedFormation.standardConfiguration.GetBaseCharaCount() - 1;
				int firstCentralChara = lastCentralChara + 2;
				int lastTopChara = chargeCount - 1;

				jumpLogic.AllocateJumpAid(chargeCount);
				for (int i = bottomChara; i < lastCentralChara; ++i)
				{
					jumpLogic.SetJumpAid(i, centralJumpAid);
				}

				for (int i = firstCentralChara; i < lastTopChara; ++i)
				{
					jumpLogic.SetJumpAid(i, centralJumpAid);
				}
			}
		}

		protected override void ResetController(ref CharacterControllerState controllerState)
		{
			jumpLogic.ResetLogic(m_petrifiedFormation, ref controllerState);
		}
	}
}
