// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI is absent): the current selection, changed with select and deselect events.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity's EventSystem, this stub has no input modules, raycasts or Update, so select,
    /// deselect, click and submit events reach components only through calls the host makes.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        /// <summary>The enabled event system (the first of those enabled).</summary>
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(system => system == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        /// <summary>True while a selection change is sending its events.</summary>
        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        internal override void EngineEnable()
        {
            if (!s_EventSystems.Contains(this))
            {
                s_EventSystems.Add(this);
            }
        }

        internal override void EngineDisable()
        {
            s_EventSystems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, BaseEventDataCache());
        }

        /// <summary>Sends OnDeselect to the old selection's handlers, then OnSelect to the new one's.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        private BaseEventData BaseEventDataCache()
        {
            if (m_DummyData == null)
            {
                m_DummyData = new BaseEventData(this);
            }
            return m_DummyData;
        }
    }
}
