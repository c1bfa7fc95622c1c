/*
 * Small UI helper components. DisableOnCallbackUI deactivates its own object on request.
 * EnableDisablePropagator copies its own enable and disable onto a list of other objects.
 * DynamicSizeUI reports zero width and height, and DynamicSizeFromTextUI overrides both with the
 * rendered size of a TextMeshPro text, padding the height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
namespace Storybook
{
    public class DisableOnCallbackUI : MonoBehaviour
    {
        //-----------------------------------------------------
        public void CallDisable()
        {
            this.gameObject.SetActive(false);
        }
    }
    public class EnableDisablePropagator : MonoBehaviour
    {
        //------------------------------------------------------------------
        [SerializeField]
        private List<GameObject> m_others = new List<GameObject>();
        //------------------------------------------------------------------
        private void OnEnable()
        {
            // Every listed object is activated when this one is enabled, whatever state it was in
            // before.
            for (int i = 0; i < m_others.Count; i++)
            {
                m_others[i].SetActive(true);
            }
        }
        //------------------------------------------------------------------
        private void OnDisable()
        {
            for (int i = 0; i < m_others.Count; i++)
            {
                // Null entries are skipped on disable, so an object already destroyed is not
                // touched.
                if(m_others[i] != null)
                    m_others[i].SetActive(false);
            }
        }
        //------------------------------------------------------------------
    }
}
public class DynamicSizeFromTextUI : DynamicSizeUI
{
    //-----------------------------------------------------
    [SerializeField]
    private TMPro.TextMeshProUGUI m_text = null;
    //-----------------------------------------------------
    public override float Height
    {
        get
        {
            // Adds a fixed 25 units to the rendered text height, so text rendered 40 high reports
            // 65. Width gets no padding.
            return (m_text.renderedHeight + 25);
        }
    }
    public override float Width
    {
        get
        {
            return m_text.renderedWidth;
        }
    }
    //-----------------------------------------------------
}
public class DynamicSizeUI : MonoBehaviour
{
    //-----------------------------------------------------
    public virtual float Height
    {
        get { return 0f; }
    }
    public virtual float Width
    {
        get { return 0f; }
    }
    //-----------------------------------------------------
}
