/*
 * Kinds of special: skill, super or bonus; SKILL is the default value.
 */
namespace Storybook
{
    public enum SpecialType
    {
        SKILL,
        SUPER,
        BONUS
    }
}
