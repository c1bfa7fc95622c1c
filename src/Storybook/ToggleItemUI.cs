/*
 * On/off switch item that moves a knob object between two inspector positions and plays sounds.
 * Click flips the value. Setting Value assigns it directly and calls the base Click only when the
 * value differs. Both paths play the general change sound and then the on or off sound, each only
 * if set and if a sound component exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Storybook
{
    public class ToggleItemUI : ItemUI
    {
        [SerializeField]
        GameObject m_toggleSwitchItem;

        [SerializeField]
        Vector2 m_offPosition;
        [SerializeField]
        Vector2 m_onPosition;

        
        [SerializeField]
        ObjectId m_onChangedSoundEvent;
        [SerializeField]
        ObjectId m_onValueONSoundEvent;
        [SerializeField]
        ObjectId m_onValueOFFSoundEvent;
        
        bool m_onOff = true;

        public bool Value
        {
            get { return m_onOff; }
            set
            {
                // Only the base click depends on an actual change. The knob update and the sounds
                // below run even when the value is unchanged, so setting true while already true
                // still plays the change and on sounds.
                if(m_onOff != value)
                {
                    base.Click();
                }
                m_onOff = value;
                UpdateImg();
                if (MySoundComponent != null && m_onChangedSoundEvent != null)
                {
                    MySoundComponent.PlayEvent(m_onChangedSoundEvent);
                }

                if (m_onOff)
                {
                    if (MySoundComponent != null && m_onValueONSoundEvent != null)
                    {
                        MySoundComponent.PlayEvent(m_onValueONSoundEvent);
                    }
                }
                else
                {
                    if (MySoundComponent != null && m_onValueOFFSoundEvent != null)
                    {
                        MySoundComponent.PlayEvent(m_onValueOFFSoundEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the base click first, then toggles and moves the knob. The sounds follow the same
        /// order as in the Value setter.
        /// </summary>
        public override void Click()
        {
            base.Click();
            m_onOff = !m_onOff;
            UpdateImg();
            if (MySoundComponent != null && m_onChangedSoundEvent != null)
            {
                MySoundComponent.PlayEvent(m_onChangedSoundEvent);
            }

            if (m_onOff)
            {
                if (MySoundComponent != null && m_onValueONSoundEvent != null)
                {
                    MySoundComponent.PlayEvent(m_onValueONSoundEvent);
                }
            }
            else
            {
                if (MySoundComponent != null && m_onValueOFFSoundEvent != null)
                {
                    MySoundComponent.PlayEvent(m_onValueOFFSoundEvent);
                }
            }
        }

        public void OnEnable()
        {
            // Places the knob for the stored value each time the item becomes active.
            UpdateImg();
        }

        void UpdateImg()
        {
            if(m_onOff)
            {
                // Only x and y come from the inspector; z is always set to 0.
                m_toggleSwitchItem.transform.localPosition = new Vector3(m_onPosition.x, m_onPosition.y, 0);
            }
            else
            {
                m_toggleSwitchItem.transform.localPosition = new Vector3(m_offPosition.x, m_offPosition.y, 0);
            }
        }
    }
}
