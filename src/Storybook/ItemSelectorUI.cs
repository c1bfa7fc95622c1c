/*
 * Manages selection in a fixed list of item views, with a marker that jumps or glides to the
 * selected one. Enabling can lay the active items out in a vertical stack, selects the current
 * item one frame later and places the marker. Navigation skips inactive items, deselects before
 * selecting and plays a move or can't-move sound. When navigation is switched off, up, down and
 * confirm do nothing. Update reads menu input itself unless that is turned off or a dialog is
 * open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Storybook
{
    /// <summary>
    /// m_itemSelected indexes m_items directly in most methods, so it must stay within the list.
    /// </summary>
    public class ItemSelectorUI : MonoBehaviour
    {
        //-----------------------------------------------------
        [SerializeField]
        private GameObject m_selectionMarker = null;
        //-----------------------------------------------------
        [SerializeField]
        private List<ItemUI> m_items = new List<ItemUI>();
        //-----------------------------------------------------
        [SerializeField]
        private bool m_sortItems = true;
        //-----------------------------------------------------
        [SerializeField]
        private bool m_sortYInverted = true;
        //-----------------------------------------------------
        [SerializeField]
        private bool m_manageItemsNavigation = true;
        //-----------------------------------------------------
        [SerializeField]
        private bool m_animateMarkerMovement = true;
        //-----------------------------------------------------
        [SerializeField]
        private bool m_manageInputInternally = true;
        //-----------------------------------------------------
        [SerializeField]
        private bool m_hideMarkerOnNavDisabled = false;
        //-----------------------------------------------------
        [SerializeField]
        private int m_itemSelected = 0;
        //-----------------------------------------------------
        [SerializeField]
        private ObjectId m_onMoveAudioEvent;
        /// <summary>
        /// Played when no active item lies beyond the selection in the requested direction.
        /// </summary>
        [SerializeField]
        private ObjectId m_onCantMoveAudioEvent;
       //-----------------------------------------------------
        [SerializeField]
        private float m_markerSpeed = 1f;
        //-----------------------------------------------------
        private Vector3 m_targetPosition;
        //-----------------------------------------------------
        private SoundComponentUI m_soundComponent = null;
        //-----------------------------------------------------
        protected SoundComponentUI MySoundComponent
        {
            get { return m_soundComponent; }
        }
        //-----------------------------------------------------
        public ItemUI CurrenItem
        {
            get
            {
                // Returns the view at the current index, even if that item is inactive.
                return m_items[m_itemSelected];
            }
        }
        //-----------------------------------------------------
        protected List<ItemUI> Items
        {
            get
            {
                return m_items;
            }
        }
        //-----------------------------------------------------
        public bool IsManageItemsNavigation
        {
            get
            {
                return m_manageItemsNavigation;
            }
        }
        //-----------------------------------------------------
        public void SelectItem(int index)
        {
            // Ignores out-of-range indexes and the index already selected, so these play no sound.
            // Unlike SelectNext, it works while navigation is off and does not check that the
            // target is active.
            if(index < m_items.Count && index >= 0 && index != m_itemSelected)
            {
                OnDeselectItem();
                m_itemSelected = index;
                if (m_soundComponent != null)
                {
                    m_soundComponent.PlayEvent(m_onMoveAudioEvent);
                }
                OnSelectedItem();
                UpdateMarkerPosition();
            }
        }
        //-----------------------------------------------------
        public void SetNavigationActive(bool active)
        {
            // The marker is shown or hidden along with navigation only when
            // m_hideMarkerOnNavDisabled is set.
            m_manageItemsNavigation = active;
            if (m_hideMarkerOnNavDisabled)
                m_selectionMarker.SetActive(active);
        }
        //-----------------------------------------------------
        private void Awake()
        {
            m_soundComponent = GetComponent<SoundComponentUI>();
        }
        //-----------------------------------------------------
        public void OnEnable()
        {
            // Layout runs first so the marker reads the final item positions. The coroutine delays
            // Selected by one frame.
            UpdateItemsPosition();
            StartCoroutine(OnSelectItemCoroutine());
            UpdateMarkerPosition();
        }
        //-----------------------------------------------------
        public void UpdateItemsPosition()
        {
            if (m_sortItems)
            {
                // Stacks active items from y 0, downward when inverted and upward otherwise. Each
                // item is centred half its height past the running edge and shifted half its width
                // to the right. Example: inverted, with heights 40 then 60, the centres land at
                // -20 and -70 and the edge ends at -100.
                float inverter = !m_sortYInverted ? 1f : -1f;
                float currentY = 0f;
                for (int i = 0; i < Items.Count; ++i)
                {
                    // Inactive items take no space, so the active ones close up.
                    if (m_items[i].gameObject.activeSelf)
                    {
                        RectTransform itemRect = m_items[i].transform as RectTransform;
                        m_items[i].transform.localPosition = new Vector3(itemRect.rect.size.x / 2, currentY + inverter * itemRect.rect.size.y / 2);

                        if (itemRect != null)
                            currentY += inverter * itemRect.rect.size.y;
                    }
                }
            }
        }
        //-----------------------------------------------------
        public void UpdateMarkerPosition()
        {
            if (m_selectionMarker != null)
            {
                // In animated mode only the target is set and Update glides the marker there;
                // otherwise the marker jumps at once.
                if (m_animateMarkerMovement)
                {
                    m_targetPosition = m_items[m_itemSelected].transform.localPosition;
                }
                else
                {
                    m_selectionMarker.transform.localPosition = m_items[m_itemSelected].transform.localPosition;
                }
            }
        }
        //-----------------------------------------------------
        public void SelectNext()
        {
            if (m_manageItemsNavigation)
            {
                // FindNextActive returns Count when no active item lies below, which leads to the
                // can't-move sound.
                int next = FindNextActive();
                if (next < m_items.Count)
                {
                    OnDeselectItem();
                    m_itemSelected = next;
                    if (m_soundComponent != null)
                    {
                        m_soundComponent.PlayEvent(m_onMoveAudioEvent);
                    }
                    OnSelectedItem();
                    UpdateMarkerPosition();
                }
                else
                {
                    if (m_soundComponent != null)
                    {
                        m_soundComponent.PlayEvent(m_onCantMoveAudioEvent);
                    }
                }
            }
        }
        //-----------------------------------------------------
        public void SelectPrev()
        {
            if (m_manageItemsNavigation)
            {
                // FindPrevActive returns -1 when no active item lies above.
                int prev = FindPrevActive();
                if (prev >= 0)
                {
                    OnDeselectItem();
                    m_itemSelected = prev;
                    if (m_soundComponent != null)
                    {
                        m_soundComponent.PlayEvent(m_onMoveAudioEvent);
                    }
                    OnSelectedItem();
                    UpdateMarkerPosition();
                }
                else
                {
                    if (m_soundComponent != null)
                    {
                        m_soundComponent.PlayEvent(m_onCantMoveAudioEvent);
                    }
                }
            }
        }
        //-----------------------------------------------------
        public void OnDeselectItem()
        {
            m_items[m_itemSelected].Deselected();
        }
        //-----------------------------------------------------
        public void OnSelectedItem()
        {
            m_items[m_itemSelected].Selected();
        }
        //-----------------------------------------------------
        public void ClickOnSelectedItem()
        {
            if (m_manageItemsNavigation)
            {
                m_items[m_itemSelected].Click();
            }
        }
        //-----------------------------------------------------
        public void Update()
        {
            // Input is skipped while any dialog is open, so the list does not react beneath it.
            if (m_manageInputInternally && !DialogUI.HasDialogActive)
            {
                // Up and down are separate checks, so pressing both on one frame moves back and
                // then forward in that same frame.
                if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuUp))
                {
                    SelectPrev();
                }
                if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuDown))
                {
                    SelectNext();
                }
                if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuConfirm))
                {
                    ClickOnSelectedItem();
                }
            }

            if (m_animateMarkerMovement && m_selectionMarker != null)
            {
                // Each frame the marker moves deltaTime * m_markerSpeed of the remaining gap. At
                // speed 1 and 60 fps that is about 1.7 percent per frame.
                m_selectionMarker.transform.localPosition = Vector3.Lerp(m_selectionMarker.transform.localPosition, m_targetPosition, Time.deltaTime * m_markerSpeed);
            }
        }
        //-----------------------------------------------------
        private int FindNextActive()
        {
            // Searches forward from the current index only and does not wrap to the top.
            for (int i = m_itemSelected + 1; i < m_items.Count; ++i)
            {
                if (m_items[i].gameObject.activeSelf)
                    return i;
            }
            return m_items.Count;
        }
        //-----------------------------------------------------
        private int FindPrevActive()
        {
            for (int i = m_itemSelected - 1; i >= 0; --i)
            {
                if (m_items[i].gameObject.activeSelf)
                    return i;
            }
            return -1;
        }
        //-----------------------------------------------------
        private IEnumerator OnSelectItemCoroutine()
        {
            // One frame of delay, so Selected runs after this frame's OnEnable calls.
            yield return null;

            OnSelectedItem();
        }
    }
}
