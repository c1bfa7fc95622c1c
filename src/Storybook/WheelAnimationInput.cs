/*
 * Drives one wheel-formation character's visuals. While the wheel spins or wall-jumps above a
 * speed threshold, the normal sprite is hidden and a blurred copy, looked up by character id, is
 * shown, with its animator fed the spin speed percentage. When the speed drops back, the character
 * is shown again and the copy is deactivated. Enabling and disabling subscribe and unsubscribe a
 * teleport listener on the wheel controller and reset the visuals. Both the character and its copy
 * are set to a negative x scale.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class WheelAnimationInput : BrigadeAnimationInput
	{
		WheelModule m_wheelModule = null;

		[Header("Spin parameters")]
		[Tooltip("Used to blend between 2 levels of blend")]
		public ObjectId spinAngularSpeedParam = new ObjectId("Spin Angular Speed", ObjectId.Usage.Animator);

		/// <summary>
		/// Compared strictly against GetSpinAngularSpeedPercentage. For example, with the default
		/// of 0.2, a percentage of 0.35 switches to the blurred copy and exactly 0.2 does not.
		/// </summary>
		[Range(0.0f,1.0f)]
		[Tooltip("Threshold on the spin angular speed to activate the blurred chara")]
		public float spinSpeedPercentageThreshold = 0.2f;

		private GameObject m_blurredChara = null;
		private Animator m_blurredCharaAnimator = null;
		/// <summary>
		/// True while the blurred copy has taken over, so that restoring the normal sprite in
		/// CheckSpin runs only once per spin.
		/// </summary>
		private bool m_spinWasActive = false;

		private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod = null;

		protected override void OnAnimationInputEnabled ()
		{
			m_wheelModule = m_formationModule as WheelModule;
			// Cleared so that a spin left over from before the input was disabled does not trigger
			// a restore.
			m_spinWasActive = false;
			
			if (character != null)
			{
				Vector3 scale = character.transform.localScale;
				scale.x = -Mathf.Abs(scale.x);
				character.transform.localScale = scale;
				
				// Needs m_wheelModule, which is why the cast above comes first.
				ConfigureBlurredChara (character);
			}

			if (m_formationModule != null)
			{
				WheelController wheelController = m_formationModule.Formation.GetFormationController() as WheelController;
				if (wheelController != null)
				{
					if (m_teleportEventMethod == null)
					{
						m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
					}
					wheelController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
				}
			}

			base.OnAnimationInputEnabled ();
		}

		protected override void OnAnimationInputDisabled ()
		{
			// Disabling always tries to bring the normal sprite back and hide the blurred copy,
			// even in the middle of a spin.
			ShowCharacter ();

			if (m_blurredChara != null)
			{
				m_blurredChara.SetActive (false);
			}

			if (m_formationModule != null)
			{
				WheelController wheelController = m_formationModule.Formation.GetFormationController() as WheelController;
				if (wheelController != null)
				{
					wheelController.teleportLogic.UnsubscribeFromTeleportEvent(m_teleportEventMethod);
				}
			}

			base.OnAnimationInputDisabled ();
		}
		
		private void LateUpdate()
		{
			if (character.IsPaused || character.gameObject.activeInHierarchy == false)
			{
				return;
			}

			CheckDead ();

			// Spin visuals are updated even for dead characters, before the checks that only run
			// for living ones.
			CheckSpin();

			if (!character.IsDead)
			{
				CheckAttackReceived ();
				CheckTintEffects();
				CheckIsHealing ();
			}
		}

		private void ConfigureBlurredChara (Character character)
		{
			m_blurredChara = m_wheelModule.GetBlurredCharaById (character.characterId);
			m_blurredCharaAnimator = m_blurredChara.GetComponent<Animator> ();

			Vector3 scale = m_blurredChara.transform.localScale;
			scale.x = -Mathf.Abs(scale.x);
			m_blurredChara.transform.localScale = scale;
		}

		private void CheckSpin()
		{
			if ((m_wheelModule.IsSpinActive || m_wheelModule.IsWallJumpActive)
				&& m_wheelModule.GetSpinAngularSpeedPercentage() > spinSpeedPercentageThreshold)
			{
				// The normal sprite is hidden every spinning frame. The blurred copy is shown and
				// its animator updated only while the brigade is visible.
				character.Hide();
				if (ActivateBlurredCharacter())
				{
					m_blurredCharaAnimator.SetFloat(spinAngularSpeedParam.Id, m_wheelModule.GetSpinAngularSpeedPercentage());
				}
				m_spinWasActive = true;
			}
			else
			{
				if (m_spinWasActive)
				{
					ShowCharacter();
					m_blurredChara.SetActive(false);
					m_spinWasActive = false;
				}
			}
		}

		private bool ShowCharacter ()
		{
			// The character is shown only when the module exists and the brigade is visible.
			// Otherwise it stays hidden, and the return value reports which case applied.
			bool characterActive = (m_wheelModule != null && m_wheelModule.IsBrigadeVisible ());
			if (characterActive)
			{
				character.Show ();
			}
			return characterActive;
		}

		private bool ActivateBlurredCharacter ()
		{
			// The blurred copy follows the brigade's visibility, so it is also deactivated while
			// the brigade is hidden.
			bool blurredActive = (m_wheelModule != null && m_wheelModule.IsBrigadeVisible ());
			m_blurredChara.SetActive (blurredActive);
			return blurredActive;
		}
	}
}
