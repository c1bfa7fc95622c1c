/*
 * Notification view whose exit timer stops while the game is paused. Each frame it pauses or
 * resumes the base class's time before running the base Update. It subscribes to pause events only
 * while enabled, and SetImage and SetText fill its icon and localized text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Storybook
{
    public class SkillUnlockedNotificationView : ViewWithExitTimeController
    {
        [SerializeField]
        protected TextMeshLocalizer m_objectText;

        [SerializeField]
        protected Image m_image;

        protected PausableObject m_pausableObject = new PausableObject();

        void OnEnable()
        {
            base.OnEnable();
            m_pausableObject.SubscribeToGamePauseEvent(null);
        }

        void OnDisable()
        {
            base.OnDisable();
            m_pausableObject.UnsubscribeFromGamePauseEvent();
        }

        protected void Update()
        {
            // Checked before base.Update so this frame's update already uses the current pause
            // state.
            if (m_pausableObject.IsPaused)
                PauseTime();
            else
                UnpauseTime();

            base.Update();
        }

        internal void SetImage(Sprite image)
        {
            m_image.sprite = image;
        }

        internal void SetText(ObjectId noticeText)
        {
            m_objectText.TextId = noticeText;
        }
    }
}
