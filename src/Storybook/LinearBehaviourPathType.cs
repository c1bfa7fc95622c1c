/*
 * Direction along a linear path; FORWARD comes first, so it is the default value.
 */
namespace Storybook
{
    public enum LinearBehaviourPathType
    {
        FORWARD,
        BACKWARD
    }
}
