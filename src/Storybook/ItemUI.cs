using UnityEngine;
using UnityEngine.EventSystems;

namespace Storybook
{
    /// <summary>
    /// One selectable entry of a menu. Selection goes through the EventSystem, so the item's own
    /// OnSelect / OnDeselect run together with those of the Button or Slider on the same object.
    /// </summary>
    public class ItemUI : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        private ObjectId m_onSelectAudioEvent;
        [SerializeField]
        private ObjectId m_onClickAudioEvent;

        private SoundComponentUI m_soundComponent = null;

        protected SoundComponentUI MySoundComponent
        {
            get { return m_soundComponent; }
        }

        protected void Awake()
        {
            m_soundComponent = GetComponent<SoundComponentUI>();
        }

        /// <summary>
        /// Makes this item the EventSystem's selection, which deselects the previous one.
        /// </summary>
        public virtual void Selected()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(gameObject);
            }
        }

        /// <summary>
        /// Clears the EventSystem's selection if it is this item; another selection is left alone.
        /// </summary>
        public virtual void Deselected()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
            {
                eventSystem.SetSelectedGameObject(null);
            }
        }

        public virtual void Click()
        {
            if (m_soundComponent != null && m_onClickAudioEvent != null)
            {
                m_soundComponent.PlayEvent(m_onClickAudioEvent);
            }
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            if (m_soundComponent != null && m_onSelectAudioEvent != null)
            {
                m_soundComponent.PlayEvent(m_onSelectAudioEvent);
            }
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        /// <summary>
        /// Silences the item's sounds, e.g. for a selection made by code rather than by the player.
        /// </summary>
        public void Mute()
        {
            if (m_soundComponent != null)
            {
                m_soundComponent.Mute();
            }
        }

        public void Unmute()
        {
            if (m_soundComponent != null)
            {
                m_soundComponent.Unmute();
            }
        }

        /// <summary>
        /// Items without a "new" marker have nothing to freeze; NewLockableItemUI keeps its marker
        /// while frozen.
        /// </summary>
        public virtual void FreezeNewMarker()
        {
        }

        public virtual void UnfreezeNewMarker()
        {
        }
    }
}
