/*
 * Input device kinds; KEYBOARD comes first, so it is the default value.
 */
namespace Storybook
{
    [System.Serializable]
    public enum InputDeviceBehaviour
    {
        KEYBOARD,
        PS4,
        XBOX,
        SWITCH
    }
}
