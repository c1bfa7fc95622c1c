/*
 * Keeps this object on a character and relays two named Spine animation events to listeners, one
 * to hide the enemy and one to show the bomb. Start attaches the handler to the skeleton's event
 * stream, and the RegisterTo methods add listeners. OnDisable drops every listener, so callers
 * must register again after each reactivation.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    public class EnemyBombTransitionEffect : MonoBehaviour
    {
        public SkeletonAnimation Animation;
        public Character followedChara;
        UnityEvent HideEnemy = new UnityEvent();
        UnityEvent ShowBomb = new UnityEvent();

        public string AnimationEventHideEnemy = "hide_enemy";
        public string AnimationEventShowBomb = "show_bomb";

        public void OnDisable()
        {
            if (HideEnemy != null)
            {
                HideEnemy.RemoveAllListeners();
            }
            if (ShowBomb != null)
            {
                ShowBomb.RemoveAllListeners();
            }
        }

        public void Start()
        {
            if (Animation == null)
            {
                Debug.LogError("SkeletonAnimation null!");
            }
            else
            {
                Animation.state.Event += OnAnimationEvent;
            }
		}

        /// <summary>
        /// Matches on the event's string payload rather than its name; a payload equal to both
        /// configured names fires both listener lists.
        /// </summary>
        void OnAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event evt)
        {
            if (evt.String == null)
            {
                Debug.LogError("OnAnimationEvent, null string");
                return;
            }

            if (evt.String.Equals(AnimationEventHideEnemy) && HideEnemy != null)
            {
                HideEnemy.Invoke();
            }

            if (evt.String.Equals(AnimationEventShowBomb) && ShowBomb != null )
            {
                ShowBomb.Invoke();
            }
        }

        void Update()
        {
            // Copies the character's position every frame, so followedChara has to be set before
            // the object is enabled.
            transform.position = followedChara.transform.position;
        }

        public void RegisterToHideEnemy(UnityAction action)
        {
            HideEnemy.AddListener(action);
        }

        public void RegisterToShowBomb(UnityAction action)
        {
            ShowBomb.AddListener(action);
        }

        public void ClearCallbacks()
        {
            HideEnemy.RemoveAllListeners();
            ShowBomb.RemoveAllListeners();
        }
    }
}
