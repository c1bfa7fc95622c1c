/*
 * Holds the three quest-status sprites that all NPCs share: give, waiting and return. They are set
 * on an editor-created asset and exposed read-only.
 */
using UnityEngine;

namespace Storybook
{    
    [CreateAssetMenu (menuName = "MenuDB/NPCCommonInfoUI")]
    public class NPCCommonInfoUI_DB : ScriptableObject 
    {
        [SerializeField] Sprite m_questGiveImg = null;
        [SerializeField] Sprite m_questWaitingImg = null;
        [SerializeField] Sprite m_questReturnImg = null;
        

        public Sprite QuestGiveImg { get { return m_questGiveImg; } }
        public Sprite QuestWaitingImg { get { return m_questWaitingImg; } }
        public Sprite QuestReturnImg { get { return m_questReturnImg; } }
    }
}
