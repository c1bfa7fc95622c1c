/*
 * Drives a StandardFormation by owning one instance of each movement and skill logic and
 * forwarding the controller lifecycle to them. SetupController must run first: it stores the
 * formation and its module, which both update methods read, and it allocates the jump aid before
 * the jump logic is set up. Run, jump and glide are stepped in the fixed update, and
 * input-triggered skills in the per-frame update. Both updates skip those calls while the
 * formation module reports motion blocked, but testudo, fall-speed capping, stuck solving and
 * comet keep running. Reset and end reach only some of the logics.
 */
using System;
using System.Collections.Generic;

namespace Storybook
{
	/// <summary>
	/// This controller is in charge of importing into a StandardFormation all the parameters and 
	/// CharacterControllerLogic structures to allow the Standard formation to move
	/// </summary>
	[Serializable] // Needed to show the script in the assets inspector
	public class StandardController : CharacterControllerWrapper, ICharacterController
	{
		public JumpLogic jumpLogic = new JumpLogic();
		
		public GlideActivationLogic glideActivationLogic = new GlideActivationLogic();
		public CometLogic cometLogic;
		public TeleportLogic teleportLogic;
		public SkillGameActivationLogic mechanismActivationLogic;
		public SkillGameActivationLogic magicActivationLogic;
		public SkillGameActivationLogic timeBendingActivationLogic;
		public BersekerActivationLogic bersekerActivationLogic;
		public MermanSongLogic mermanSongLogic;
		public StuckSolver stuckSolverLogic;

		public StandardRunLogic runLogic = new StandardRunLogic();
		public StandardAttack attackLogic = new StandardAttack();
		public TimeFreezingLogic timeFreezingLogic = new TimeFreezingLogic();
		public TestudoLogic testudoLogic = new TestudoLogic();

		public float centralJumpAid;

		[NonSerialized]
		private StandardFormation m_standardFormation = null;

		[NonSerialized]
		private FormationModule m_formationModule = null;

		public void SetupController(IFormation formation)
		{
			// Callers must pass a StandardFormation, because the cast yields null otherwise and
			// ConfigureJumpAid reads the result straight away.
			m_standardFormation = formation as StandardFormation;
			m_formationModule = formation.GetFormationModule();
			ConfigureJumpAid();
			jumpLogic.SetupJumpLogic(m_standardFormation);
			glideActivationLogic.SetupGlideLogic(formation);
			timeFreezingLogic.SetupTimeFreezing(formation);
			testudoLogic.SetupTestudoLogic(formation);
			cometLogic.SetupCometLogic(formation);
			teleportLogic.SetupTeleportLogic(formation);
			mechanismActivationLogic.SetupSkillGameLogic(formation);
			magicActivationLogic.SetupSkillGameLogic(formation);
			timeBendingActivationLogic.SetupSkillGameLogic(formation);
			bersekerActivationLogic.SetupBersekerLogic(formation);
			mermanSongLogic.SetupMermanSongLogic(formation);
			stuckSolverLogic.SetupStuckSolver(formation);
		}

		public void FixedUpdateController()
		{
			// Only the input-driven movement is gated here; the testudo, fall-speed and
			// stuck-solver steps below still run on every fixed step.
			if (!m_formationModule.IsMotionBlocked)
			{
				runLogic.FixedUpdate(Brigade.BrigadeInputManager.Horizontal, m_standardFormation);
				// Jump and glide read the same Jump input in the same step, with jump first.
				jumpLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_standardFormation);
				glideActivationLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_standardFormation);
			}
			
			// Testudo gets the fixed timestep here and the frame delta in UpdateController.
			testudoLogic.FixedUpdate(UnityEngine.Time.fixedDeltaTime);
			maxFallSpeedLogic.FixedUpdate(m_standardFormation);
			stuckSolverLogic.FixedUpdate(m_standardFormation);
		}

		public void UpdateController()
		{
			if (!m_formationModule.IsMotionBlocked)
			{
				attackLogic.Update(Brigade.BrigadeInputManager.NormalAttack, m_standardFormation);
				timeFreezingLogic.Update(Brigade.BrigadeInputManager.TimeFreezingActivation);
				teleportLogic.Update(Brigade.BrigadeInputManager.HorizontalTeleportActivation, Brigade.BrigadeInputManager.VerticalTeleportActivation);
				// The three skill-game activations all receive the same Interaction input each
				// frame, in this order.
				mechanismActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
				magicActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
				timeBendingActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
				bersekerActivationLogic.Update(Brigade.BrigadeInputManager.BersekerActivation);
				mermanSongLogic.Update(Brigade.BrigadeInputManager.MermanSongActivation);
			}
			
			// Testudo and comet still receive their inputs while motion is blocked.
			testudoLogic.Update(Brigade.BrigadeInputManager.TestudoActivation, UnityEngine.Time.deltaTime);
			cometLogic.Update(Brigade.BrigadeInputManager.CometActivation);
		}

		public void ExtractControllerState(out CharacterControllerState controllerState)
		{
			jumpLogic.SaveState(out controllerState);
		}

		/// <summary>
		/// Only the testudo and the activation-style logics get EndLogic; the other logics have no
		/// end step here.
		/// </summary>
		public void EndController(List<Character> characterList)
		{
			testudoLogic.EndLogic();
			mechanismActivationLogic.EndLogic();
			magicActivationLogic.EndLogic();
			timeBendingActivationLogic.EndLogic();
			bersekerActivationLogic.EndLogic();
		}

		/// <summary>
		/// Allocates one aid slot per character and writes centralJumpAid into two index ranges,
		/// each with an exclusive upper bound. For example, a base count of 4 with 8 characters
		/// gives lastCentralChara 3 and firstCentralChara 5, so indices 1–2 and 5–6 are set, while
		/// 0, 3, 4 and 7 keep whatever the allocation holds. With no characters nothing is
		/// allocated.
		/// </summary>
		private void ConfigureJumpAid()
		{
			int chargeCount = m_standardFormation.GetCharacterCount();
			if (chargeCount > 0)
			{
				int bottomChara = 1; // the first chara is an invisible platform and should not be counted by the jump logic
				int lastCentralChara = m_standardFormation.standardConfiguration.GetBaseCharaCount() - 1;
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

		/// <summary>
		/// Comet, stuck solver, run and attack logics are not reset here.
		/// </summary>
		protected override void ResetController(ref CharacterControllerState controllerState)
		{
			// We set the new jump state
			jumpLogic.ResetLogic(m_standardFormation, ref controllerState);
			glideActivationLogic.ResetLogic();
			timeFreezingLogic.ResetLogic();
			testudoLogic.ResetLogic();
			teleportLogic.ResetLogic();
			mechanismActivationLogic.ResetLogic();
			magicActivationLogic.ResetLogic();
			timeBendingActivationLogic.ResetLogic();
			bersekerActivationLogic.ResetLogic();
			mermanSongLogic.ResetLogic();
		}
	}
}
