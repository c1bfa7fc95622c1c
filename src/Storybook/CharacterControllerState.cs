/*
 * A snapshot of jump-related controller state: whether a double jump is possible, whether jump was
 * released, and a jump input timer.
 */
namespace Storybook
{
   public struct CharacterControllerState
   {
      public bool canDoubleJump;
      public bool jumpHasBeenReleased;
      public float jumpInputTimer;
   }
}
