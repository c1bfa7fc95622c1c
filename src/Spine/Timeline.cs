/*
 * One Apply call takes a skeleton, two times, an event list and an alpha, plus two flags that
 * default to false.
 */
namespace Spine
{
   public interface Timeline
   {
      void Apply(Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, bool setupPose = false, bool mixingOut = false);
   }
}
