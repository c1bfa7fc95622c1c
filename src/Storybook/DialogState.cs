/*
 * Three dialog states, running from Inactive at 0 through Active to Finished.
 */
namespace Storybook
{
   public enum DialogState
   {
      Inactive,
      Active,
      Finished,
   }
}
