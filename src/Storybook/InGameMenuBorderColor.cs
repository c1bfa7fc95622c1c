/*
 * Fades a UI image's color to a new target over m_transitionTime seconds. SetColor starts a linear
 * blend from the current color, Update advances it each frame, and OnEnable jumps straight to the
 * target.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Storybook
{
    public class InGameMenuBorderColor : MonoBehaviour
    {
        [SerializeField] private Image m_targetSprite;
        [SerializeField] private float m_transitionTime;
        [SerializeField] private Color m_currentColor;
        [SerializeField] private Color m_targetColor;

        private Color m_startColorAnimaiton;
        private bool m_transitionInProgress;
        private float m_currentTransitionTime;

        public void SetColor(Color newColor)
        {
            m_startColorAnimaiton = m_currentColor;
            m_targetColor = newColor;
            m_transitionInProgress = true;
            m_currentTransitionTime = 0;
        }

        private void OnEnable()
        {
            // Update does not run while the object is disabled, so enabling applies the last
            // target at once and drops any unfinished blend.
            if (m_currentColor != m_targetColor)
            {
                m_currentColor = m_targetColor;
                m_targetSprite.color = m_currentColor;
            }

            m_transitionInProgress = false;
        }

        private void Update()
        {
            if (m_transitionInProgress)
            {
                // Example: with m_transitionTime 0.5, after 0.25 s the blend factor is 0.5,
                // halfway. A zero time goes straight to the else branch, so no division by zero
                // happens.
                m_currentTransitionTime += Time.deltaTime;
                if (m_currentTransitionTime < m_transitionTime)
                {
                    m_currentColor = Color.Lerp(m_startColorAnimaiton, m_targetColor, m_currentTransitionTime / m_transitionTime);
                    m_targetSprite.color = m_currentColor;
                }
                else
                {
                    m_currentColor = m_targetColor;
                    m_transitionInProgress = false;
                    m_targetSprite.color = m_currentColor;
                }
            }
        }
    }
}
