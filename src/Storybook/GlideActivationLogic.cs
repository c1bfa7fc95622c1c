/*
 * Decides when a glide may start. After a double jump the logic arms itself, waits for the jump
 * input to be released and then pressed again while still airborne, and requests the glide once.
 * Landing, a sent request or ResetLogic disarms it.
 */
using System;
using UnityEngine;

namespace Storybook
{
	//Responsible for "logic" related to the Glide Activation and its behaviour
	[Serializable]
	public class GlideActivationLogic 
	{
		/// <summary>
		/// True from a detected double jump until landing or a glide request.
		/// </summary>
		private bool m_logicEnabled;
		/// <summary>
		/// Set once the jump input has dropped to about zero after arming, so the press that caused
		/// the double jump cannot also start a glide.
		/// </summary>
		private bool m_readyForGlideInput;
		private ISpecial m_glideSpecial;
		[NonSerialized]
		private GlideFormation m_glideFormation;

		public ObjectId glideSpecialId = new ObjectId("Glide special id", ObjectId.Usage.Animator);

		public GlideActivationLogic () 
		{
		}

		public void SetupGlideLogic(IFormation formation)
		{
			formation.AddSpecial (glideSpecialId);

			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null)
			{
				m_glideSpecial = specialManager.GetSpecialById (glideSpecialId);
			}

			FormationManager formationManager = formation.GetFormationManager ();
			if (formationManager != null)
			{
				m_glideFormation = formation.GetFormationManager().glideFormation;
			}
		}

		public void FixedUpdate(float jumpInput, IFormation formation)
		{
			if (m_glideSpecial != null && m_glideSpecial.IsUnlocked ())
			{
				if (!m_logicEnabled)
				{
					FormationModule formationModule = formation.GetFormationModule ();
					if (formationModule.IsDoubleJumpTriggered)
					{
						m_logicEnabled = true;
						m_readyForGlideInput = false;
					}
				}
				if (m_logicEnabled)
				{
					if (formation.IsFormationOnGround ())
					{
						m_logicEnabled = false;
					}
					else
					{
						if (m_readyForGlideInput)
						{
							bool glideActivation = jumpInput > 0.5f;
							// If setup found no glide formation, the logic stays armed without
							// ever requesting.
							if (glideActivation && m_glideFormation != null)
							{
								m_glideFormation.ActivationRequest ();
								m_logicEnabled = false;
							}
						}
						else
						{
							// Example: holding 1.0 after the double jump keeps this false;
							// dropping to 0 sets it true, and a later press above 0.5 requests the
							// glide.
							m_readyForGlideInput = jumpInput <= 0.001f;
						}
					}
				}
			}
		}

		public void ResetLogic()
		{
			m_logicEnabled = false;
			m_readyForGlideInput = false;
		}
	}
}
