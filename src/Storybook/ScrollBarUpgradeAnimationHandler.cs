/*
 * Plays a bar-upgrade animation on a MultiScrollbarUI. StartUpgradeAnimation freezes the bar's
 * value and fires one of the Animator triggers "To1" to "To5". Later, SetBarTo1 through SetBarTo5
 * switch the shown bar to the matching index and unfreeze the value. Until one of them runs,
 * SetValue calls on the bar are ignored.
 */
using UnityEngine;

namespace Storybook
{
    public class ScrollBarUpgradeAnimationHandler : MonoBehaviour
    {
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private MultiScrollbarUI m_scrollbar;

        public void StartUpgradeAnimation(int v)
        {
            m_scrollbar.FreezeValue();

            // A value outside 1 to 5 fires no trigger but still leaves the bar frozen.
            switch(v)
            {
            case 1: m_animator.SetTrigger("To1"); break;               
            case 2: m_animator.SetTrigger("To2"); break;               
            case 3: m_animator.SetTrigger("To3"); break;               
            case 4: m_animator.SetTrigger("To4"); break;               
            case 5: m_animator.SetTrigger("To5"); break;               
            }        
        }        

        public void SetBarTo1()
        {
            // SetActiveBar indexes the scrollbar list directly, so the list needs entries up to
            // the highest index used here, which is 5.
            m_scrollbar.SetActiveBar(1);
            m_scrollbar.UnfreezeValue();
        }

        public void SetBarTo2()
        {
            m_scrollbar.SetActiveBar(2);
            m_scrollbar.UnfreezeValue();
        }

        public void SetBarTo3()
        {
            m_scrollbar.SetActiveBar(3);
            m_scrollbar.UnfreezeValue();
        }                

        public void SetBarTo4()
        {
            m_scrollbar.SetActiveBar(4);
            m_scrollbar.UnfreezeValue();
        }                

        public void SetBarTo5()
        {
            m_scrollbar.SetActiveBar(5);
            m_scrollbar.UnfreezeValue();
        }                
    }
}
