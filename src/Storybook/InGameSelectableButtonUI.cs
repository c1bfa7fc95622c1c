/*
 * A menu button that carries an inspector-set ObjectId. After the base selection handling, it
 * raises inspector-wired events that pass the button itself. A controller such as OptionsView can
 * then tell which entry gained or lost focus by reading MyId.
 */
using UnityEngine;
using System;

namespace Storybook
{
    [Serializable]
    public class InGameButtonUIISelectedEvent : UnityEngine.Events.UnityEvent<InGameSelectableButtonUI>
    {
    }

    public class InGameSelectableButtonUI : ButtonItemUI
    {
        [SerializeField]
        private InGameButtonUIISelectedEvent OnSelectedEvent;

        [SerializeField]
        private InGameButtonUIISelectedEvent OnDeselectEvent;

        [SerializeField]
        private ObjectId m_Id;

	    public ObjectId MyId
	    {
	        get { return m_Id; }
	    }

        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnSelect(eventData);
            OnSelectedEvent.Invoke(this);
        }

        public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnDeselect(eventData);



            OnDeselectEvent.Invoke(this);
        }
    }
}
