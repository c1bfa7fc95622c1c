/*
 * Mirrors Portal state into the book Animator every frame: the open flag, the current destination
 * index, and page-turn triggers. Portal's previous/next selection events only set flags. Update
 * pushes those flags into the animator as triggers, and LateUpdate clears them, so each selection
 * fires its trigger once. The portal UI is shown only while the portal is open and the animator's
 * layer 0 is in the show-UI state, unless SetUIDisabled has forced it off.
 */
using UnityEngine;

namespace Storybook
{
    public class PortalAnimation : MonoBehaviour
    {
        public Animator portalAnimator;
        public Portal portal;
        public PortalUI portalUI;

        [Header("Animation Parameters ID")]
        public ObjectId bookOpenParam;
        public ObjectId destinationParam;
        public ObjectId prevDestinationParam;
        public ObjectId TurnPageLeftParam;
        public ObjectId TurnPageRightParam;

        [Header("Animation state ID")]
        public ObjectId showUIStateId;

        /// <summary>
        /// Index the book is turning away from, sent as a float to prevDestinationParam.
        /// </summary>
        private float m_prevDestinationIndex = 0;
        private bool m_resetTrigger = false;
        private bool m_triggerPageLeft = false;
        private bool m_triggerPageRight = false;
        private bool m_UIDisabled = false;

        public bool IsCurrentAnimation(ObjectId currentAnimationId)
        {
            // Checks layer 0 only. The Id must equal the state's short-name hash for a match.
            return portalAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == currentAnimationId.Id;
        }

        public void SetUIDisabled()
        {
            m_UIDisabled = true;
        }

        public void SetUIEnabled()
        {
            m_UIDisabled = false;
        }


        private void Start()
        {
            // Previous selection turns the page left and next selection turns it right. The same
            // method groups are passed again in OnDestroy, and equal delegates let the removal
            // work.
            portal.SubscribeToDestinationSelected(TriggerPageLeftAnimation, TriggerPageRightAnimation);
        }

        void Update()
        {
            portalAnimator.SetBool(bookOpenParam.Id, portal.IsPortalOpen());
            portalAnimator.SetFloat(destinationParam.Id, portal.GetCurrentDestinationIndex());

            if (m_triggerPageLeft)
            {
                // Set before the trigger so the transition reads which page it is leaving.
                portalAnimator.SetFloat(prevDestinationParam.Id, m_prevDestinationIndex);
                portalAnimator.SetTrigger(TurnPageLeftParam.Id);

                // Tells LateUpdate that a trigger was consumed this frame and the request flags
                // can be cleared.
                m_resetTrigger = true;
            }

            if (m_triggerPageRight)
            {
                portalAnimator.SetFloat(prevDestinationParam.Id, m_prevDestinationIndex);
                portalAnimator.SetTrigger(TurnPageRightParam.Id);

                m_resetTrigger = true;
            }

            UIUpdate();
        }

        void LateUpdate()
        {
            if (m_resetTrigger)
            {
                m_triggerPageLeft = false;
                m_triggerPageRight = false;

                m_resetTrigger = false;
            }
        }

        void OnDestroy()
        {
            portal.UnsubscribeFromDestinationSelected(TriggerPageLeftAnimation, TriggerPageRightAnimation);
        }

        private void TriggerPageLeftAnimation(int prevIndex, int currentIndex)
        {
            m_prevDestinationIndex = prevIndex;
            m_triggerPageLeft = true;
        }

        private void TriggerPageRightAnimation(int prevIndex, int currentIndex)
        {
            m_prevDestinationIndex = prevIndex;
            m_triggerPageRight = true;
        }

        private void UIUpdate()
        {
            // A forced disable wins over the animator state.
            if (m_UIDisabled)
            {
                portalUI.DisableUI();
            }
            else
            {
                // manage portal UI
                AnimatorStateInfo currentAnimatorState = (portalAnimator.GetCurrentAnimatorStateInfo(0));

                if (portal.IsPortalOpen() && currentAnimatorState.shortNameHash == showUIStateId.Id)
                {
                    portalUI.EnableUI();
                }
                else
                {
                    portalUI.DisableUI();
                }
            }
        }
    }
}
