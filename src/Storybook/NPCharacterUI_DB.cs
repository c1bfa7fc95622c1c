/*
 * An editor asset that links one NPC id to its display data: localized text ids for name, quote,
 * description and each quest phase, a large image, an animation clip and the states in which the
 * NPC is hidden. Callers read its data through read-only properties. CheckHideState tells whether
 * a given NPC state is in the hide list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Editor class used to link NPCs with UI data. i.e Images, texts, etc
    /// 
    /// To create a instance of this class use the editor Editor -> MenuDB -> NPCharacterUI
    /// </summary>
    [CreateAssetMenu(menuName = "MenuDB/NPCharacterUI")]
    public class NPCharacterUI_DB : ScriptableObject

    {
        [SerializeField] ObjectId m_npcId = default;

        [SerializeField] ObjectId m_unlockedById = default;

        [SerializeField] ObjectId m_name = default;

        [SerializeField] Sprite m_bigImage = default;

        [SerializeField] ObjectId m_LongName = default;

        [SerializeField] ObjectId m_QuoteText = default;

        [SerializeField] ObjectId m_LostObjectText = default;

        [SerializeField] ObjectId m_QuestNoText = default;

        [SerializeField] ObjectId m_QuestGiverText = default;

        [SerializeField] ObjectId m_QuestHopingText = default;

        [SerializeField] ObjectId m_QuestWaitingText = default;

        [SerializeField] ObjectId m_QuestDoneText = default;

        [SerializeField] ObjectId m_DescriptionText = default;

        [SerializeField] AnimationClip m_NPCAnimation = default;

        /// <summary>
        /// New assets start with READY in the list, so an NPC is hidden in READY unless the list is
        /// edited.
        /// </summary>
        [SerializeField] List<Npc.State> m_hideStateList = new List<Npc.State>() { Npc.State.READY}; 
        

        public ObjectId Id { get { return m_npcId; } }
        public ObjectId UnlockedById { get { return m_unlockedById; } }

        public ObjectId NameTextId { get { return m_name; } }

        public List<Npc.State> HideStateList { get { return m_hideStateList; } }

        public Sprite BigPicture                     { get { return m_bigImage; } }
        public ObjectId LongName                      { get { return m_LongName; } }
        public ObjectId QuoteText                    { get { return m_QuoteText; } }
        public ObjectId QuestNoText                  { get { return m_QuestNoText; } }
        public ObjectId QuestGiverText               { get { return m_QuestGiverText; } }
        public ObjectId QuestHopingText              { get { return m_QuestHopingText; } }
        public ObjectId QuestWaitingText             { get { return m_QuestWaitingText; } }
        public ObjectId QuestDoneText                { get { return m_QuestDoneText; } }
        public ObjectId DescriptionText              { get { return m_DescriptionText; } }
        public ObjectId LostObjectText               { get { return m_LostObjectText; } }

        public AnimationClip NPCAnimation { get { return m_NPCAnimation; } }

        /// <summary>
        /// Scans the list in order and stops at the first match. With the list [READY, WAITING],
        /// passing WAITING returns true and passing RETURN returns false. An empty list always
        /// returns false.
        /// </summary>
        public bool CheckHideState(Npc.State npcState)
        {
            bool bFound = false;
            for(int i =0; i < m_hideStateList.Count; i++)
            {
                if(npcState == m_hideStateList[i])
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }
    }
}
