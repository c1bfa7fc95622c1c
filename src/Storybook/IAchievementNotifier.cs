/*
 * A notifier that is configured with an achievement and a GameObject and is then driven through
 * Update.
 */
namespace Storybook
{
   public interface IAchievementNotifier
   {
      void Configure(Achievement achievement, UnityEngine.GameObject gameObject);
      void Update();
   }
}
