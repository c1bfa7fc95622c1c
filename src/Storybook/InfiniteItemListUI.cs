/*
 * Shows a long data list through a fixed window of reusable item views plus one spare view.
 * m_scrollItemIndex is the selected index in the whole pool, and m_windowItemsOffsetInDataPool is
 * the pool index shown in the first slot, so their difference is the selected slot. Moves inside
 * the window glide the selection marker. A move past either edge rotates the spare into the
 * window, refills it through the overridable UpdateItemFromData, and scrolls every view by one
 * item height before selecting. Update reads input only when input is enabled and no scroll is
 * running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
namespace Storybook
{
    /// <summary>
    /// All views need RectTransforms, and the window needs at least two views, because an edge move
    /// places the incoming view against its neighbour.
    /// </summary>
    public class InfiniteItemListUI : MonoBehaviour
    {
        //-----------------------------------------------------
        [SerializeField]
        protected List<ItemUI> m_windowItemsList = new List<ItemUI>();
        //-----------------------------------------------------
        [SerializeField]
        private ObjectId m_cantSelectNextAudioEvent;
        //-----------------------------------------------------
        [SerializeField]
        private ItemUI m_extraItem;
        //-----------------------------------------------------
        [SerializeField]
        private ScriptableObject[] m_dataPool;
        //-----------------------------------------------------
        [SerializeField]
        private GameObject m_selectionMarker;
        //-----------------------------------------------------
        [SerializeField]
        private Slider m_slider;
        //-----------------------------------------------------
        [SerializeField]
        private float m_ScrollSpeed;
        //-----------------------------------------------------
        [SerializeField]
        private float m_SelectorSpeed;
        //-----------------------------------------------------
        [SerializeField]
        private float m_insideWindowsSelectionWait = 1;
        //-----------------------------------------------------
        private SoundComponentUI m_soundComponent = null;
        //-----------------------------------------------------
        private int m_windowItemsOffsetInDataPool = 0;
        //-----------------------------------------------------
        // item index from whole data.
        private int m_scrollItemIndex = 0;
        //-----------------------------------------------------
        private bool m_movingItemsList = false;
        //-----------------------------------------------------
        private bool m_animateMarkerMovement = false;
        //-----------------------------------------------------
        private bool m_selectItemOnEnd = false;
        //-----------------------------------------------------
        private Vector3 m_targetPosition = Vector3.zero;
        //-----------------------------------------------------
        private float m_scrollDirection = 0f; // 1 = up   0 = none   -1 = down
        /// <summary>
        /// A scroll sets this to the height of a window view when it starts, and ScrollItems stops
        /// once m_scrolledDist reaches it.
        /// </summary>
        private float m_scrollSize = 0f; // item scrolling size from rectransform
        private float m_scrolledDist = 0f; // item scroller distance
        //-----------------------------------------------------
        private float m_waitUntilNextSelection = 0f;
        //-----------------------------------------------------
        private bool enableInput;
        //-----------------------------------------------------
        protected SoundComponentUI MySoundComponent
        {
            get { return m_soundComponent; }
        }
        //-----------------------------------------------------
        protected int WindowIndex
        {
            // Example: with offset 3 and selected pool index 5, slot 2 of the window is the
            // selected view.
            get { return m_scrollItemIndex - m_windowItemsOffsetInDataPool; }
        }
        //-----------------------------------------------------
        public bool EnableInput
        {
            // While this is false, Update returns at once, so input, scrolling, marker movement
            // and the slider all stop.
            set { enableInput = value; }
        }
        //-----------------------------------------------------
        public void SetDataItems(ScriptableObject[] dataItems)
        {
            m_dataPool = dataItems;
            // Refills every window view at the current offset; the selection index is not changed
            // here.
            UpdateItemsContent();
        }
        //-----------------------------------------------------
        public virtual void UpdateItemFromData(int itemIdx, ScriptableObject item)
        {
        }
        //-----------------------------------------------------
        public void ResetSelection()
        {
            // The selected view is deselected before the indexes are reset, because afterwards
            // WindowIndex would point at slot 0.
            if (m_windowItemsList[WindowIndex] != null)
            {
                m_windowItemsList[WindowIndex].FreezeNewMarker();
                m_windowItemsList[WindowIndex].Deselected();
                m_windowItemsList[WindowIndex].UnfreezeNewMarker();
            }
            // Content is refilled only when the window had scrolled. Afterwards slot 0 shows pool
            // entry 0 and is the selected slot.
            if (m_windowItemsOffsetInDataPool != 0)
            {
                m_windowItemsOffsetInDataPool = 0;
                UpdateItemsContent();
            }
            m_scrollItemIndex = 0;
        }
        //-----------------------------------------------------
        public void SelectNext()
        {
            // At the last pool entry there is nothing below, so only the can't-move sound plays,
            // and only if both a sound component and an event are set.
            if (m_scrollItemIndex == m_dataPool.Length - 1)
            {
                // can't go down
                if (m_soundComponent != null && m_cantSelectNextAudioEvent != null)
                {
                    m_soundComponent.PlayEvent(m_cantSelectNextAudioEvent);
                }
                return;
            }

            // The view is deselected through the old index before the index is incremented.
            m_windowItemsList[WindowIndex].Deselected();
            ++m_scrollItemIndex;

            // If the new index still falls inside the window, only the marker moves. Example: with
            // four views and offset 0, moving from 3 to 4 gives slot 4, which is outside the
            // window, so the window scrolls instead.
            if (m_scrollItemIndex - m_windowItemsOffsetInDataPool < m_windowItemsList.Count)
            {
                m_selectItemOnEnd = false;
                m_animateMarkerMovement = true;
                m_targetPosition = m_windowItemsList[m_scrollItemIndex - m_windowItemsOffsetInDataPool].transform.localPosition;
                // Starts the input cooldown, so a held button steps through items inside the
                // window at the configured pace.
                m_waitUntilNextSelection = m_insideWindowsSelectionWait;

                m_windowItemsList[WindowIndex].Selected();
            }
            else
            {
                // The marker stops animating while the views under it move. OnScrollListEnd
                // selects the target when the scroll ends.
                m_animateMarkerMovement = false;
                // MoveWindowDown makes the old spare the last slot and fills it with the next
                // entry. PlaceOnBottom then puts it directly under the previous last view, and the
                // upward scroll pulls it into view.
                MoveWindowDown();
                PlaceOnBottom(m_windowItemsList[m_windowItemsList.Count - 1], m_windowItemsList[m_windowItemsList.Count - 2]);
                m_selectItemOnEnd = true;

                StartMoveUpAnimation();
            }
        }

        //-----------------------------------------------------
        public void SelectPrev()
        {
            // Mirrors SelectNext: at pool index 0 only the can't-move sound plays.
            if (m_scrollItemIndex == 0)
            {
                // can't go up
                if (m_soundComponent != null && m_cantSelectNextAudioEvent != null)
                {
                    m_soundComponent.PlayEvent(m_cantSelectNextAudioEvent);
                }
                return;
            }

            m_windowItemsList[WindowIndex].Deselected();
            --m_scrollItemIndex;

            // A negative slot means the item lies above the window, so the window scrolls down to
            // reveal it instead of moving the marker.
            if (m_scrollItemIndex - m_windowItemsOffsetInDataPool >= 0)
            {
                m_selectItemOnEnd = false;
                m_animateMarkerMovement = true;
                m_targetPosition = m_windowItemsList[m_scrollItemIndex - m_windowItemsOffsetInDataPool].transform.localPosition;
                m_waitUntilNextSelection = m_insideWindowsSelectionWait;

                m_windowItemsList[WindowIndex].Selected();
            }
            else
            {
                m_animateMarkerMovement = false;
                // MoveWindowUp puts the spare in slot 0 with the previous entry, and PlaceOnTop
                // stacks it just above the view now in slot 1.
                MoveWindowUp();
                PlaceOnTop(m_windowItemsList[0], m_windowItemsList[1]);
                m_selectItemOnEnd = true;

                StartMoveDownAnimation();
            }
        }
        //-----------------------------------------------------
        protected void Awake()
        {
            // The sound component is optional; SelectNext and SelectPrev check it for null before
            // playing.
            m_soundComponent = GetComponent<SoundComponentUI>();
        }
        //-----------------------------------------------------
        private void OnEnable()
        {
            // Each time the list is shown, it returns to the first pool entry and the marker
            // starts gliding toward slot 0.
            ResetSelection();

            m_animateMarkerMovement = true;
            m_targetPosition = m_windowItemsList[m_scrollItemIndex - m_windowItemsOffsetInDataPool].transform.localPosition;
            StartCoroutine(OnSelectItemOnEnableCoroutine());
        }
        //-----------------------------------------------------
        private IEnumerator OnSelectItemOnEnableCoroutine()
        {
            // Waiting one frame lets the OnEnable calls of this frame finish before the view is
            // selected.
            yield return null;

            m_windowItemsList[WindowIndex].Mute();
            m_windowItemsList[WindowIndex].Selected();
            m_windowItemsList[WindowIndex].Unmute();
        }
        //-----------------------------------------------------
        private void Update()
        {
            if (!enableInput)
                return;

            // While a scroll runs, input is ignored. Selection changes resume only after
            // ScrollItems finishes.
            if (m_movingItemsList)
            {
                ScrollItems();
            }
            else
            {
                // GetButton reads held buttons, so input repeats whenever the cooldown runs out.
                // The countdown is clamped at 0 so it does not keep falling while the list is
                // idle.
                m_waitUntilNextSelection -= Time.deltaTime;
                if (m_waitUntilNextSelection <= 0f)
                {
                    m_waitUntilNextSelection = 0f;
                    if (InputReader.Instance.GetButton(InputConsts.Action.MenuUp))
                    {
                        SelectPrev();
                    }
                    else if (InputReader.Instance.GetButton(InputConsts.Action.MenuDown))
                    {
                        SelectNext();
                    }
                }
            }

            if (m_animateMarkerMovement)
            {
                // The target is read again every frame because the selected view can itself move.
                m_targetPosition = m_windowItemsList[m_scrollItemIndex - m_windowItemsOffsetInDataPool].transform.localPosition;
                // The Lerp factor of deltaTime * speed eases the marker. With speed 10 at 60 fps,
                // it covers about a sixth of the remaining gap each frame.
                m_selectionMarker.transform.localPosition = Vector3.Lerp(m_selectionMarker.transform.localPosition, m_targetPosition, Time.deltaTime * m_SelectorSpeed);
            }

            if (m_slider && m_dataPool != null && m_dataPool.Length > 0)
            {
                // The slider shows the position through the whole pool: index 5 of 11 entries
                // gives 5/10 = 0.5.
                m_slider.value = (float)m_scrollItemIndex / (float)(m_dataPool.Length - 1);
            }
        }
        //-----------------------------------------------------
        private void StartMoveDownAnimation()
        {
            m_movingItemsList = true;
            // Direction -1 moves every view down, by the height of the view in the last slot.
            m_scrollDirection = -1;

            RectTransform itemRect = m_windowItemsList[m_windowItemsList.Count - 1].transform as RectTransform;
            m_scrollSize = itemRect.rect.height;
            m_scrolledDist = 0f;
        }
        //-----------------------------------------------------
        private void StartMoveUpAnimation()
        {
            m_movingItemsList = true;
            // Direction +1 moves every view up, by the height of the view in slot 0.
            m_scrollDirection = 1;

            RectTransform itemRect = m_windowItemsList[0].transform as RectTransform;
            m_scrollSize = itemRect.rect.height;
            m_scrolledDist = 0f;
        }
        //-----------------------------------------------------
        private void UpdateItemsContent()
        {
            for (int i = 0; i < m_windowItemsList.Count; i++)
            {
                // Slot i shows pool entry offset + i, so with offset 2, slot 0 shows entry 2.
                UpdateItemFromData(i, m_dataPool[i+ m_windowItemsOffsetInDataPool]);
            }
        }
        //-----------------------------------------------------
        private void MoveWindowUp()
        {
            // The spare enters at slot 0 and the view pushed past the end becomes the new spare,
            // so the window keeps its size.
            m_windowItemsList.Insert(0, m_extraItem);
            m_extraItem = m_windowItemsList[m_windowItemsList.Count - 1];
            m_windowItemsList.RemoveAt(m_windowItemsList.Count - 1);
            m_windowItemsOffsetInDataPool--;

            // Only the incoming slot is refilled. The other views keep their content and shift by
            // one slot.
            UpdateItemFromData(0, m_dataPool[m_windowItemsOffsetInDataPool]);
        }
        //-----------------------------------------------------
        private void MoveWindowDown()
        {
            ItemUI firstItem = m_windowItemsList[0];
            m_windowItemsList.RemoveAt(0);
            m_windowItemsList.Add(m_extraItem);
            m_extraItem = firstItem;
            m_windowItemsOffsetInDataPool++;

            // The new last slot gets entry offset + Count - 1. With four views and the offset now
            // 1, that is entry 4.
            UpdateItemFromData(m_windowItemsList.Count - 1, m_dataPool[m_windowItemsOffsetInDataPool + m_windowItemsList.Count - 1]);
        }
        //-----------------------------------------------------
        private void OnScrollListEnd()
        {
            // Only window scrolls set this flag, because marker moves have already selected their
            // view.
            if (m_selectItemOnEnd)
            {
                m_windowItemsList[WindowIndex].Selected();
            }
        }
        //-----------------------------------------------------
        private void PlaceOnTop(ItemUI item, ItemUI onTopOff)
        {
            RectTransform itemRect = item.transform as RectTransform;
            RectTransform topOffItemRect = onTopOff.transform as RectTransform;

            // Centres are spaced by half of each height. A 100-high item placed above a 60-high
            // neighbour at y 0 lands at y 80.
            item.transform.localPosition = new Vector3(item.transform.localPosition.x,
                                        topOffItemRect.transform.localPosition.y + (itemRect.rect.height / 2 + topOffItemRect.rect.height / 2),
                                        item.transform.localPosition.z);
        }
        //-----------------------------------------------------
        private void PlaceOnBottom(ItemUI item, ItemUI onTopOff)
        {
            RectTransform itemRect = item.transform as RectTransform;
            RectTransform topOffItemRect = onTopOff.transform as RectTransform;

            // Uses the same spacing as PlaceOnTop, but places the item below its neighbour.
            item.transform.localPosition = new Vector3(item.transform.localPosition.x,
                                        topOffItemRect.transform.localPosition.y - (itemRect.rect.height / 2 + topOffItemRect.rect.height / 2),
                                        item.transform.localPosition.z);
        }
        //-----------------------------------------------------
        private void ScrollItems()
        {
            float deltaDist = m_ScrollSpeed * Time.deltaTime;
            bool lastStep = false;

            // The last frame's step is trimmed so the total equals m_scrollSize exactly. With size
            // 100, 90 already scrolled and a step of 25, only 10 is applied.
            if (deltaDist + m_scrolledDist >= m_scrollSize)
            {
                deltaDist = m_scrollSize - m_scrolledDist;
                lastStep = true;
            }

            m_scrolledDist += deltaDist;

            // scroll extra item to pull item in
            RectTransform itemRect = m_extraItem.transform as RectTransform;
            // The spare holds the view that just left the window, so moving it too makes that view
            // slide out with the others.
            itemRect.anchoredPosition = new Vector2(itemRect.anchoredPosition.x, itemRect.anchoredPosition.y + m_scrollDirection * deltaDist);

            for (int i = 0; i < m_windowItemsList.Count; i++)
            {
                itemRect = m_windowItemsList[i].transform as RectTransform;
                itemRect.anchoredPosition = new Vector2(itemRect.anchoredPosition.x, itemRect.anchoredPosition.y + m_scrollDirection * deltaDist);
            }

            if (lastStep)
            {
                // The item is selected before the moving flag clears, and input is read again from
                // the next frame.
                OnScrollListEnd();
                m_movingItemsList = false;
            }
        }
        //-----------------------------------------------------
    }
}
