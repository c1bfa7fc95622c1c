/*
 * Credits kinds; INVALID comes first, so it is this enum's default value.
 */
namespace Storybook
{
    public enum InGameCreditsType
    {
        INVALID,
        REAL,
        FAKE
    }
}
