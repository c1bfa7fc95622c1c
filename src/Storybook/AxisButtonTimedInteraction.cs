/*
 * Decides each frame whether a button-plus-axis input counts as triggered, using a time window
 * that opens when either input is first seen. CheckActivation must be called once per frame with
 * that frame's delta time, since the timer and flags are kept between calls. Reset clears only the
 * timer state, so an ongoing activation is kept.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class AxisButtonTimedInteraction
    {        
        [Tooltip("Time interval whitin button is pressed and axis is active and the action is considered triggered. If <= 0 the timed mechanism is disabled")]
        public float interactionTime;
        
        /// <summary>
        /// Stays true from activation until either the button or the axis is released.
        /// </summary>
        private bool m_activated;
        /// <summary>
        /// True while the window is open. It stays open as long as the button or the axis is held.
        /// </summary>
        private bool m_runInteractionTimer;
        private float m_interactionTimer;
        
        public AxisButtonTimedInteraction()
        {
        }        

        public void Reset()
        {
            m_interactionTimer = 0.0f;
            m_runInteractionTimer = false;            
        }

        public bool CheckActivation(bool axis, bool button, float dt)
        {            
            // With the window disabled, this is simply button && axis on every frame.
            if (interactionTime <= 0.0f)
            {
                return (button) ? (axis) : false;
            }                       
            if(m_runInteractionTimer)
            {
                // Keeps the window open while the button or the axis is held, and closes it once
                // both are released.
                m_runInteractionTimer = (button) ? (true) : (axis);                
            }                        
            if (!m_activated)
            {
                if (m_runInteractionTimer)
                {                  
                    // Example with interactionTime 0.2 and dt 0.1: on frame 1 only the button is
                    // down, so the window opens with the timer at 0. On frame 2 both inputs are
                    // down and the timer reaches 0.1, which is within 0.2, so the input activates.
                    m_interactionTimer += dt;                    
                    if (m_interactionTimer <= interactionTime)
                    {                       
                        if (button)
                        {                            
                            if (axis)
                            {
                                m_activated = true;
                                // Pushes the timer past the window so that holding on after a
                                // release cannot activate again. A fresh press is needed after
                                // both inputs are let go.
                                m_interactionTimer = interactionTime + 1.0f;
                            }                            
                        }                       
                    }                    
                }
                else
                {                   
                    // The frame that opens the window neither advances the timer nor tests for
                    // activation.
                    m_runInteractionTimer = (button) ? (true) : (axis); 
                    m_interactionTimer = 0.0f;                    
                }                    
            }
            else
            {
                if (!button || !axis)
                {                   
                    m_activated = false;
                }                    
            }            
            return m_activated;            
        }
        
    }
}
