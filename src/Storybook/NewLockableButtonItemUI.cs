using UnityEngine.EventSystems;

namespace Storybook
{
    /// <summary>
    /// A NewLockableItemUI that clicks like ButtonItemUI: the click is sent on as a submit to the
    /// Button on the same object.
    /// </summary>
    public class NewLockableButtonItemUI : NewLockableItemUI
    {
        public override void Click()
        {
            base.Click();
            ExecuteEvents.Execute(gameObject, null, ExecuteEvents.submitHandler);
        }
    }
}
