/*
 * Warm-up counterparts of the Awake, Start, Update and OnDestroy steps.
 */
namespace Storybook
{
    public interface IWarmUp
    {
        void WarmUpAwake();
        void WarmUpStart();
        void WarmUpUpdate();
        void WarmUpOnDestroy();
    }
}
