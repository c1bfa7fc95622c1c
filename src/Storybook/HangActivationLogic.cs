/*
 * Picks which hang area a formation should grab and triggers it on interaction. Setup loads the
 * hang special and its set of special areas from the special manager, and the hang formation from
 * the formation manager. While not already hanging, Update marks the nearest suitable area as
 * selected each frame. On interaction it either requests a hang on that area or forces a reset
 * onto it, depending on the mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
	//Responsible for "logic" related to the Hang Activation and its behaviour
	[Serializable]
	public class HangActivationLogic
	{
		/// <summary>
		/// Chooses what interaction does: RESET_HANG calls ForceReset on the selected area, TO_HANG
		/// calls ActivationRequest.
		/// </summary>
		public enum ACTIVATION_MODE
		{
			RESET_HANG,
			TO_HANG
		}

		[NonSerialized]
		private HangFormation m_hangFormation;
		[NonSerialized]
		private ISpecial m_hangSpecial;
		[NonSerialized]
		private SpecialArea m_specialAreaSelected;
		/// <summary>
		/// Slot of the character whose position is measured against each area.
		/// </summary>
		private int m_charaTestIndex;
		[NonSerialized]
		private HashSet<SpecialArea> m_hangSwingAreaSet;
		[NonSerialized]
		private ACTIVATION_MODE m_activationMode;

		public ObjectId hangSpecialId = new ObjectId("Hang special id", ObjectId.Usage.Animator);

		public HangActivationLogic()
		{
		}

		/// <summary>
		/// False before setup, or when the special manager had no such special.
		/// </summary>
		public bool IsHangSpecialUnlocked()
		{
			return m_hangSpecial != null && m_hangSpecial.IsUnlocked ();
		}

		public void SetupHangLogic(IFormation formation, int charaTestIndex, ACTIVATION_MODE mode)
		{
			formation.AddSpecial (hangSpecialId);

			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null)
			{
				m_hangSpecial = specialManager.GetSpecialById (hangSpecialId);
				m_hangSwingAreaSet = specialManager.GetSpecialAreaSet(hangSpecialId);
			}

			FormationManager formationManager = formation.GetFormationManager ();
			if (formationManager != null)
			{
				m_hangFormation = formation.GetFormationManager ().hangFormation;
			}

			m_charaTestIndex = charaTestIndex;
			m_activationMode = mode;
		}

		public void Update(bool interaction, IFormation formation)
		{
			// Runs only when areas exist and the hang joint is off, so selection stops while the
			// formation hangs.
			if (m_hangSwingAreaSet != null && m_hangSwingAreaSet.Count > 0 && !m_hangFormation.hangConfiguration.IsJointEnabled ())
            {
				Character character = formation.GetCharacterInSlot (m_charaTestIndex);
				SpecialArea closestHangArea = null;
				SpecialArea secondClosestHangArea = null;
				float closestHangDistanceSqr = -1.0f;


				foreach (var area in m_hangSwingAreaSet)
				{
					float charaDistanceSqr = (character.transform.position - area.transform.position).sqrMagnitude;
					if (closestHangDistanceSqr < 0.0f || charaDistanceSqr < closestHangDistanceSqr)
					{
						// When a nearer area is found, the previous best moves into
						// secondClosestHangArea, so it is the runner-up only for the order in
						// which the set is iterated.
						secondClosestHangArea = closestHangArea;
						closestHangArea = area;
						closestHangDistanceSqr = charaDistanceSqr;
					}
				}
					
				SpecialArea hangArea = closestHangArea;
				// Skips the area last swung from when another one is available, so the formation
				// moves on instead of grabbing it again.
				if (secondClosestHangArea != null && m_hangFormation.GetLastHangSwingArea() == hangArea)
				{
					hangArea = secondClosestHangArea;
				}

				// Clears the highlight on the previously selected area before marking the new one,
				// so this logic flags at most one area.
				if (m_specialAreaSelected != null && m_specialAreaSelected != hangArea)
				{
					m_specialAreaSelected.SpecialAreaSelected = false;
				}
				m_specialAreaSelected = hangArea;
				m_specialAreaSelected.SpecialAreaSelected = true;

				if (interaction)
				{
					if (m_activationMode == ACTIVATION_MODE.RESET_HANG)
					{
						m_hangFormation.ForceReset (m_specialAreaSelected);
					}
					else
					{
						m_hangFormation.ActivationRequest (m_specialAreaSelected);
					}
				}
			}
		}

		public void ResetLogic()
		{
			// With the set empty, Update does nothing.
			m_hangSwingAreaSet.Clear ();
		}
	}
}
