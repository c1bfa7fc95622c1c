/*
 * Moves a Spine track to a given frame, and can also skip events and halt further playback.
 */
namespace Storybook
{
    public class AnimationHelper
    {
        //////////////////////////////////////////////////////////////////////////
        public static Spine.TrackEntry JumpToFrame(SkeletonAnimation skeletonAnimation, int trackIndex, int frame, bool skipEvents, bool stop)
        {
            if(skeletonAnimation == null)
                return null;

            // A track with nothing playing yields null, which the overload below passes straight
            // back.
            var track = skeletonAnimation.state.GetCurrent(trackIndex);
            var result = JumpToFrame(track, frame, skipEvents, stop);
            // Runs the component's update right after the jump rather than waiting for the next
            // frame.
            skeletonAnimation.Update();
            return result;
        }

        //////////////////////////////////////////////////////////////////////////
        public static Spine.TrackEntry JumpToFrame(Spine.TrackEntry trackEntry, int frame, bool skipEvents, bool stop)
        {
            if(trackEntry != null)
            {
                // The frame number is divided by 30 to get the track time, so frame 45 becomes
                // 1.5.
                var time = frame / 30f;
                trackEntry.time = time;
                trackEntry.previous = null; // Skip mixing.

                // Skips event processing at target time
                if(skipEvents)
                    trackEntry.lastTime = time;

                // If true, stops frame updating
                if(stop)
                    trackEntry.timeScale = 0;
            }
            return trackEntry;
        }
    }
}
