/*
 * Runs the base item click, then sends a UI submit event to this same gameObject.
 */
using UnityEngine.EventSystems;

namespace Storybook
{
    public class ButtonItemUI : ItemUI
    {
        public override void Click()
        {
            base.Click();
            ExecuteEvents.Execute(gameObject, null, ExecuteEvents.submitHandler);
        }
    }
}
