/*
 * Selects a pull-push area near the formation and requests activation of the pull-push formation.
 * SetupPullPushLogic registers the special and fetches the area set and the pull-push formation.
 * Each frame, Update picks the area ahead of the slot-0 character and keeps it highlighted while
 * the formation is valid. It also disables other brigade interaction while an area is selected.
 * EndLogic clears the highlight and re-enables interaction.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Storybook {
	[System.Serializable]
	public class PullPushActivationLogic{
		[Tooltip("Id of the pull push special")]
		public ObjectId pullPushSpecialId;
	
		[System.NonSerialized]
		PullPushFormation m_pullPushFormation;
		[System.NonSerialized]
		SpecialArea m_specialAreaSelected = null;
		[System.NonSerialized]
		HashSet <SpecialArea> m_pullPushAreaSet;

		public void SetupPullPushLogic(IFormation startFormation){
			
			startFormation.AddSpecial (pullPushSpecialId);

			FormationManager fm = startFormation.GetFormationManager();
			if (fm != null) {
				m_pullPushFormation = startFormation.GetFormationManager ().pullPushFormation;
			}
			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null) {
				m_pullPushAreaSet = specialManager.GetSpecialAreaSet (pullPushSpecialId);
				ISpecial ps = specialManager.GetSpecialById (pullPushSpecialId);
				if (m_pullPushFormation != null)
					m_pullPushFormation.SetPullPushSpecial (ps);
			}
		}
		public void Update(bool pullPushActivation, IFormation startFormation){
			// Valid means not hanging and in the target shape.
			bool isFormationValid = !startFormation.GetFormationModule().IsHanging && startFormation.IsInTargetShape();
			// Cleared on each call and set again only while an area stays selected.
			Brigade.BrigadeInputManager.InteractionDisabled = false;
			if (m_pullPushAreaSet != null && m_pullPushAreaSet.Count > 0) {
				SpecialArea seekAreaSelected = null;
				bool frontSideRight = startFormation.GetCharacterInSlot (0).GetCharacterSide == CharacterSide.RIGHT;
				Vector2 formationPos = (Vector2)startFormation.GetFormationPosition ();
				// Takes the first area ahead of the facing side; if none lies ahead, the last area
				// visited stays chosen.
				foreach (SpecialArea pa in m_pullPushAreaSet) {
					seekAreaSelected = (SpecialArea)pa;
					if (frontSideRight) {
						if (pa.transform.position.x > formationPos.x) {
							seekAreaSelected = (SpecialArea)pa;
							break;
						}
					} else {
						if (pa.transform.position.x < formationPos.x) {
							seekAreaSelected = (SpecialArea)pa;
							break;
						}
					}
				}

				if (m_specialAreaSelected != null) {
					// The previous area is deselected when the choice changes or the formation
					// becomes invalid.
					if (m_specialAreaSelected != seekAreaSelected || !isFormationValid) {
						m_specialAreaSelected.SpecialAreaSelected = false;
						m_specialAreaSelected = null;
					}
				}

				if (isFormationValid) {
					// The side comes from the area's position rather than the facing, e.g. an area
					// at x 4 with the formation at x 2 gives RIGHT.
					CharacterSide pushSide = seekAreaSelected.transform.position.x > formationPos.x ? CharacterSide.RIGHT : CharacterSide.LEFT;
					m_specialAreaSelected = seekAreaSelected;
					m_specialAreaSelected.SpecialAreaSelected = true;
					if (pullPushActivation)
					if (m_specialAreaSelected != null)
						m_pullPushFormation.ActivationRequest (m_specialAreaSelected, pushSide);
				}

				if (m_specialAreaSelected != null && m_specialAreaSelected.SpecialAreaSelected) {
					Brigade.BrigadeInputManager.InteractionDisabled = true;
				}
			}
		}

		public void EndLogic(){
			if (m_specialAreaSelected != null) {
				m_specialAreaSelected.SpecialAreaSelected = false;
			}
			Brigade.BrigadeInputManager.InteractionDisabled = false;
		}
	}
}
