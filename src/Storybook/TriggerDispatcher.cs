/*
 * Forwards this object's 2D trigger enter, stay and exit callbacks to public delegates that other
 * code assigns; when a delegate is unassigned, its callback does nothing.
 */
using UnityEngine;

namespace Storybook
{
    public class TriggerDispatcher : MonoBehaviour
    {
        public delegate void TriggerDispatcherDelegate(Collider2D other);

        /// <summary>
        /// These are public fields, so assigning with = replaces any earlier handler, while += adds
        /// one.
        /// </summary>
        public TriggerDispatcherDelegate m_OnTriggerEnter;
        public TriggerDispatcherDelegate m_OnTriggerStay;
        public TriggerDispatcherDelegate m_OnTriggerExit;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (m_OnTriggerEnter != null)
            {
                m_OnTriggerEnter(other);
            }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (m_OnTriggerStay != null)
            {
                m_OnTriggerStay(other);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (m_OnTriggerExit != null)
            {
                m_OnTriggerExit(other);
            }
        }
    }
}
