using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Editor class used to link quest events with notice UI data. i.e Images, texts, etc
    /// 
    /// To create a instance of this class use the editor Editor -> MenuDB -> QuestNoticeUI
    /// </summary>
    [CreateAssetMenu(menuName = "MenuDB/QuestNoticeUI")]
    public class QuestNoticeUI_DB : ScriptableObject
    {
        /// <summary>
        /// Picks the notice layout; the lookup ignores it and matches on quest Id and task type
        /// only.
        /// </summary>
        public enum ENoticeType
        {
            eObjFound,
            eCompleted
        };


        [SerializeField] ObjectId m_id = default;
        /// <summary>
        /// Together with the event type below, forms the key used by
        /// MenuDB.FindQuestNoticeByQuestIdAndType.
        /// </summary>
        [SerializeField] ObjectId m_questId = default;
        [SerializeField] Task.TaskType m_questEventType = default;
        [SerializeField] ENoticeType m_noticeUIType = default;
        [SerializeField] ObjectId m_text = default;
        [SerializeField] Sprite m_image = default;

        public ObjectId Id { get { return m_id; } }
        public ObjectId QuestId { get { return m_questId; } }
        public Task.TaskType EventType { get { return m_questEventType; } }
        public ENoticeType NoticeUIType { get { return m_noticeUIType; } }
        public ObjectId NoticeText { get { return m_text; } }
        public Sprite Image { get { return m_image; } }
    }
}
