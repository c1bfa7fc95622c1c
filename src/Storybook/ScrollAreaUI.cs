/*
 * Scrolls a content area inside a mask, driven by a 0..1 slider that the menu's right vertical
 * input axis moves each frame. Each Update first places the content from the current slider value,
 * then applies input, so input shows on screen one frame later. The scroll bar is hidden while the
 * content is shorter than the mask.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Storybook
{
    public class ScrollAreaUI : MonoBehaviour
    {
        [SerializeField]
        GameObject m_scrollBar;

        [SerializeField]
        Slider m_slider;

        [SerializeField]
        RectMask2D m_scrollMask;

        [SerializeField]
        DynamicSizeUI m_resizableArea;

        [SerializeField]
        bool m_resetSliderOnEnable = true;

        [SerializeField]
        float m_scrollSpeed = 1;

        void OnEnable()
        {
            if (m_resetSliderOnEnable)
            {
                m_slider.value = 0;
            }
        }

        void Update()
        {
            RectTransform contentRect = m_resizableArea.gameObject.transform as RectTransform;
            RectTransform maskRect = m_scrollMask.gameObject.transform as RectTransform;
            // The travel range is content height minus mask height, clamped to [0, content
            // height]. For example, height 800, a 300 mask and slider 0.5 give y 250. Content
            // shorter than the mask gets range 0 and stays at the top.
            contentRect.anchoredPosition = new Vector2(0, m_slider.value * Mathf.Clamp(m_resizableArea.Height - maskRect.sizeDelta.y, 0, m_resizableArea.Height));

            {
                var inputReader = InputReader.Instance;

                {
                    var mouseAxis = inputReader.GetAxis(InputConsts.Action.MenuRightVertical);
                    // Input is scaled by speed and frame time, so the rate is per second. A
                    // positive axis value lowers the slider, and the result is kept within 0..1.
                    m_slider.value = Mathf.Clamp01(m_slider.value + -mouseAxis * m_scrollSpeed * Time.deltaTime);

                    if (m_resizableArea.Height < maskRect.sizeDelta.y)
                    {
                        m_scrollBar.SetActive(false);
                    }
                    else
                    {
                        m_scrollBar.SetActive(true);
                    }
                }
            }
        }

        public void ResetSlider()
        {
            m_slider.value = 0;
        }
    }
}
