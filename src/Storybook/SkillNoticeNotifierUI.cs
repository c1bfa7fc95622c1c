/*
 * Shows a skill-unlocked notification when the item-change observer reports a skill that is not
 * buyable, filling the view's icon and name text before activating it. The subscription to the
 * observer waits for the level system's load-complete callback. That callback then unsubscribes
 * itself, so it subscribes only once. The view is deactivated again when its exit animation
 * finishes.
 */
using UnityEngine;

namespace Storybook
{
    public class SkillNoticeNotifierUI : MonoBehaviour
    {
        [SerializeField]
        SkillUnlockedNotificationView m_skillUnlockedView;

        void OnEnable()
        {
            // Removing before adding keeps one handler across repeated enables.
            m_skillUnlockedView.OnExitAnimationDone -= OnSkillUnlockedExitViewDone;
            m_skillUnlockedView.OnExitAnimationDone += OnSkillUnlockedExitViewDone;
        }

        void Start()
        {
            LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
        }

        void OnDestroy()
        {
            var observer = ItemChangeStateObserver.Instance;
            // The observer instance may no longer exist during teardown, hence the null check.
            if (observer != null)
            {
                observer.UnsubscribeFromItemChangeStateEvent(ItemChangeStateEvent);
            }
        }

        void LoadCallback()
        {
            var observer = ItemChangeStateObserver.Instance;
            if (observer != null)
            {
                observer.SubscribeToItemChangeStateEvent(ItemChangeStateEvent);
            }
            LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
        }

        void ItemChangeStateEvent(EChangingStatusItemType itemType, ObjectId itemId)
        {
            if (itemType == EChangingStatusItemType.eSkill)
            {
                var skill = MenuDB.Instance.FindSkillActionById(itemId);
                // Ids not found in the menu database are ignored.
                if(skill != null)
                {
                    if (skill.IsBuyable == false)
                    {
                        m_skillUnlockedView.SetImage(skill.SmallIcon);
                        m_skillUnlockedView.SetText(skill.NameTextId);
                        m_skillUnlockedView.gameObject.SetActive(true);
                    }
                }
            }
        }

        void OnSkillUnlockedExitViewDone()
        {
            m_skillUnlockedView.gameObject.SetActive(false);
        }
    }
}
