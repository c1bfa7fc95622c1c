/*
 * Picks which skill-game area the start formation may trigger and, when asked, hands it to the
 * pyramid formation. SetupSkillGameLogic must run first: it registers the special on the formation
 * and caches the pyramid formation, the special and its set of areas, which Update reads every
 * frame. Update chooses the first area whose game is not won yet. It keeps at most one area
 * flagged as selected, and only while the formation is not hanging and is in its target shape. On
 * an activation request it passes the special, the area and a side to the pyramid formation, and
 * EndLogic clears the selected flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {

    [System.Serializable]
    public class SkillGameActivationLogic {

        [Tooltip ("Id of the skill game special")]
        public ObjectId skillGameSpecialId;

        [Tooltip ("If false, the chara on top of the pyramid will be ahead respect the others")]
        public bool topCharaBack = true;

        /// <summary>
        /// The formation given to SetupSkillGameLogic; Update dereferences it with no null check,
        /// so setup must come before the first Update.
        /// </summary>
        [System.NonSerialized] private IFormation m_startFormation;
        [System.NonSerialized] private PyramidFormation m_pyramidFormation;
        [System.NonSerialized] private SpecialArea m_specialAreaSelected;
        [System.NonSerialized] private ISpecial m_skillGameSpecial;
        /// <summary>
        /// Areas the special manager holds for skillGameSpecialId; it stays null when no special
        /// manager exists, and Update then does nothing.
        /// </summary>
        [System.NonSerialized] private HashSet<SpecialArea> m_skillGameAreaSet;

        public void SetupSkillGameLogic (IFormation startFormation) {
            m_startFormation = startFormation;
            m_startFormation.AddSpecial (skillGameSpecialId);

            FormationManager formationManager = m_startFormation.GetFormationManager ();
            if (formationManager != null) {
                m_pyramidFormation = m_startFormation.GetFormationManager ().pyramidFormation;
            }

            SpecialManager specialManager = Brigade.SpecialManager;
            if (specialManager != null) {
                m_skillGameAreaSet = specialManager.GetSpecialAreaSet (skillGameSpecialId);
                m_skillGameSpecial = specialManager.GetSpecialById (skillGameSpecialId);
            }
        }

        public void Update (bool skillGameActivation) {
            bool validStartShape = !m_startFormation.GetFormationModule ().IsHanging && m_startFormation.IsInTargetShape ();
            Vector2 starttFormationPosition = m_startFormation.GetFormationPosition ();

            if (m_skillGameAreaSet != null && m_skillGameAreaSet.Count > 0) {
                SpecialArea areaToSelect = null;
                // The first area the set yields whose game is not won yet is selected; won areas
                // are skipped.
                foreach (SpecialArea skillGameArea in m_skillGameAreaSet) {
                    SkillGameObjReference skillGameReference = skillGameArea.GetComponent<SkillGameObjReference> ();
                    if (!skillGameReference.skillGameObj.IsGameWon()) {
                        areaToSelect = skillGameArea;
                        break;
                    }
                }

                // The old flag is cleared before a new one is set, so at most one area carries
                // SpecialAreaSelected; this also clears it when every area is won and areaToSelect
                // is null.
                if (m_specialAreaSelected != null) {
                    if (m_specialAreaSelected != areaToSelect || !validStartShape) {
                        // It's not in the trigger or not within a valid shape, so it can't be selected
                        m_specialAreaSelected.SpecialAreaSelected = false;
                        m_specialAreaSelected = null;
                    }
                }


                // Checks if the start formation position is within any trigger
                if (validStartShape && areaToSelect != null) {
                    // The side is where the area lies relative to the formation: area x 10 and
                    // formation x 4 give RIGHT, and equal x gives LEFT.
                    CharacterSide characterSide = areaToSelect.transform.position.x > starttFormationPosition.x ? CharacterSide.RIGHT : CharacterSide.LEFT;
                    
                    m_specialAreaSelected = areaToSelect;
                    m_specialAreaSelected.SpecialAreaSelected = true;

                    // SetSpecial runs before ActivationRequest, so the pyramid formation already
                    // has the skill-game special when the request arrives.
                    if (skillGameActivation && m_specialAreaSelected != null) {
                        m_pyramidFormation.SetSpecial (m_skillGameSpecial);
                        m_pyramidFormation.ActivationRequest (m_specialAreaSelected, characterSide, topCharaBack);
                    }
                }
            }
        }

        public void ResetLogic () { }

        /// <summary>
        /// Only the flag is cleared; the cached area reference is kept.
        /// </summary>
        public void EndLogic () {
            if (m_specialAreaSelected != null) {
                m_specialAreaSelected.SpecialAreaSelected = false;
            }
        }

    }

}
