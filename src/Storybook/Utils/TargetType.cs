/*
 * Target filter: the brigade, others, or all; Brigade is the default value.
 */
namespace Storybook.Utils
{
    public enum TargetType
    {
        Brigade,
        Other,
        All
    }
}
