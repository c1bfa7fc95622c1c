/*
 * Declares one callback, LastFrameUpdate, for a frame's last update pass.
 */
namespace Storybook
{
    public interface ILastUpdateListener
    {
        void LastFrameUpdate();
    }
}
