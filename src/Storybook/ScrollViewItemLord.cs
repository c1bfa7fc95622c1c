/*
 * Declares a serializable event that carries a BrigadeComponentItem, and a panel that shows one
 * hero: a character slot plus a fixed set of skill slots filled from the hero's database entry.
 * Selection is kept as one index: 0 is the character, i+1 is skill slot i, and -1 means nothing is
 * selected. Navigation moves that index and selects the matching Button. UpdateFromBrigade must
 * run before the navigation or status methods, because they read the stored hero entry. Mute,
 * unmute and new-marker freezing are passed on to the character and every skill slot.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Storybook
{
    /// <summary>
    /// Serializable so Unity can store and show this event's listeners in the inspector.
    /// </summary>
    [Serializable]
    public class BrigadeComponentItemSelectedEvent : UnityEvent<BrigadeComponentItem>
    {
        public BrigadeComponentItemSelectedEvent()
            : base()
        {
        }
    }

    public class BrigadeComponentInfo : MonoBehaviour
    {
        [SerializeField]
        BrigadeComponentItem m_character;

        [SerializeField]
        System.Collections.Generic.List<BrigadeComponentItem> m_skillsActions;

        BrigadeHeroUI_DB m_dbInfo;

        bool m_showInfos = false;

        /// <summary>
        /// Starts at -1 and goes back to -1 each time the panel is disabled, so a re-enabled panel
        /// has no selection.
        /// </summary>
        int m_selectedElement = -1;
        public int SelectedElement { get { return m_selectedElement; } }

        /// <summary>
        /// Index 0 maps to the character and any higher index to skill slot index minus one. Read
        /// this only after a selection is made, since -1 has no slot.
        /// </summary>
        public ObjectId SelectedItemId
        {
            get
            {
                if (m_selectedElement == 0) return m_character.MyItemId;
                else return m_skillsActions[m_selectedElement - 1].MyItemId;
            }
        }

        public void OnEnable()
        {
        }

        public void OnDisable()
        {
            m_selectedElement = -1;
        }

        public void Mute()
        {
            m_character.Mute();
            for (int i = 0; i < m_skillsActions.Count; ++i)
            {
                m_skillsActions[i].Mute();
            }
        }

        public void Unmute()
        {
            m_character.Unmute();
            for (int i = 0; i < m_skillsActions.Count; ++i)
            {
                m_skillsActions[i].Unmute();
            }
        }

        internal void FreezeNewMarker()
        {
            m_character.FreezeNewMarker();
            for (int i = 0; i < m_skillsActions.Count; ++i)
            {
                m_skillsActions[i].FreezeNewMarker();
            }
        }

        internal void UnfreezeNewMarker()
        {
            m_character.UnfreezeNewMarker();
            for (int i = 0; i < m_skillsActions.Count; ++i)
            {
                m_skillsActions[i].UnfreezeNewMarker();
            }
        }

        public void UpdateFromBrigade(BrigadeHeroUI_DB hero, bool showInfos)
        {
            m_dbInfo = hero;
            m_showInfos = showInfos;
            UpdateUI();
        }

        /// <summary>
        /// Shows the first N skill slots, where N is the hero's skill count, and hides the rest.
        /// With 5 slots and 3 skills, slots 3 and 4 become inactive. Skills beyond the slot count
        /// get no slot.
        /// </summary>
        void UpdateUI()
        {
            m_character.UpdateFromDb(m_dbInfo, m_showInfos);
            m_character.UpdateShowInfos(m_showInfos);
            for (int i = 0; i < m_skillsActions.Count; ++i)
            {
                if (i < m_dbInfo.SkillActions.Count)
                {
                    m_skillsActions[i].gameObject.SetActive(true);
                    m_skillsActions[i].UpdateFromDb(m_dbInfo.SkillActions[i], m_showInfos);
                }
                else
                {
                    m_skillsActions[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Selects the character's Button and sets index 0 directly, not through SelectElement.
        /// </summary>
        internal void SelectFirstElement()
        {
            m_character.GetComponent<Button>().Select();
            m_selectedElement = 0;
        }

        /// <summary>
        /// Returns false when the character (index 0) or nothing (-1) is selected, so the caller
        /// can move focus elsewhere.
        /// </summary>
        internal bool SelectPreviousElement()
        {
            if (m_selectedElement > 0)
            {
                m_selectedElement--;
                SelectElement(m_selectedElement);
                return true;
            }

            return false;
        }

        internal bool SelectNextElement()
        {
            // The upper limit is the visible skill count rather than that count minus one because
            // index 0 is the character, so the last visible skill is at index equal to that count.
            int visibleSkills = Math.Min(m_skillsActions.Count, m_dbInfo.SkillActions.Count);
            // With 5 slots and 3 skills, visibleSkills is 3. Index 3 is the last skill, so from 3
            // this returns false instead of moving into a hidden slot.
            if (m_selectedElement < visibleSkills)
            {
                m_selectedElement++;
                SelectElement(m_selectedElement);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Indices below zero are ignored and leave the selection unchanged; an index past this
        /// hero's last skill selects that skill, since the slots after it are hidden.
        /// </summary>
        internal void SelectElement(int elemIdx)
        {
            if (elemIdx < 0) return;
            elemIdx = Math.Min(elemIdx, m_dbInfo.SkillActions.Count);
            if (elemIdx == 0)
            {
                SelectFirstElement();
            }
            else if (elemIdx < m_skillsActions.Count + 1)
            {
                // The slot index is one less than the element index. When the hero has more skills
                // than slots, the clamped index can exceed the slot count; it then fails the check
                // above and the selection stays as it was.
                m_selectedElement = elemIdx;
                m_skillsActions[m_selectedElement - 1].GetComponent<Button>().Select();
            }
        }

        internal void DeselectCurrentElement()
        {
            if (m_selectedElement == 0)
            {
            }
        }

        /// <summary>
        /// Reports the showInfos flag passed to the last UpdateFromBrigade call.
        /// </summary>
        internal bool IsUnlocked()
        {
            return m_showInfos;
        }

        /// <summary>
        /// Refreshes only the slot whose item matches and reports whether one matched. The
        /// character is checked first, then skill slots in order, stopping at the first match.
        /// </summary>
        internal bool UpdateItemStatus(ObjectId item)
        {
            if (m_character.MyItemId == item)
            {
                m_character.UpdateFromDb(m_dbInfo, m_showInfos);
                return true;
            }
            else
            {
                for (int i = 0; i < m_skillsActions.Count; ++i)
                {
                    // The bound check skips hidden slots that have no skill entry.
                    if (i < m_dbInfo.SkillActions.Count && m_dbInfo.SkillActions[i].Id == item)
                    {
                        m_skillsActions[i].UpdateFromDb(m_dbInfo.SkillActions[i], m_showInfos);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Like UpdateItemStatus but for skills only, refreshing the matching slot through its
        /// unlock-animation path; the character's id returns false.
        /// </summary>
        internal bool StartUnlockAnimaton(ObjectId item)
        {
            for (int i = 0; i < m_skillsActions.Count; ++i)
            {
                if (i < m_dbInfo.SkillActions.Count && m_dbInfo.SkillActions[i].Id == item)
                {
                    m_skillsActions[i].UpdateFromDBUnlockAnimation(m_dbInfo.SkillActions[i], m_showInfos);
                    return true;
                }
            }
            return false;
        }
    }
}
