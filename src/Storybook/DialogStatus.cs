/*
 * Holds a single flag that tells whether a dialog has finished.
 */
namespace Storybook
{
   public struct DialogStatus
   {
      public bool dialogFinished;
   }
}
