/*
 * An enter button choice in which IGNORE is -1, which makes ENTER_BUTTON_CIRCLE 0 and
 * ENTER_BUTTON_CROSS 1.
 */
namespace Storybook
{
   [System.Serializable]
   public enum EnterButtonBehaviour
   {
      IGNORE = -1,
      ENTER_BUTTON_CIRCLE,
      ENTER_BUTTON_CROSS,
   }
}
