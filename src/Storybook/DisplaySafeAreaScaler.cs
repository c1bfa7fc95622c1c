/*
 * Scales its own RectTransform every frame to the platform's display safe-area ratio. It sets x
 * and y to the same value so the UI resizes uniformly, and leaves z at its existing scale.
 */
using UnityEngine;

namespace Storybook
{
    public class DisplaySafeAreaScaler : MonoBehaviour
    {
        //-----------------------------------------------------
        private RectTransform m_rectTransform = null;
        //-----------------------------------------------------
        private void Awake()
        {
            m_rectTransform = GetComponent<RectTransform>();
        }
        //-----------------------------------------------------
        private void Update()
        {
            Vector3 scale = m_rectTransform.localScale;
            // The ratio is read anew each frame, so a change to it shows on the next frame without
            // any event.
            scale.x = scale.y = PlatformSystem.Instance.DisplaySafeAreaRatio;
            m_rectTransform.localScale = scale;
        }
    }
}
