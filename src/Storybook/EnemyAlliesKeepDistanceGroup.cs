/*
 * Keep-distance group sizes None, Small and Medium, numbered 0 to 2.
 */
namespace Storybook
{
   public enum EnemyAlliesKeepDistanceGroup
   {
      None,
      Small,
      Medium,
   }
}
