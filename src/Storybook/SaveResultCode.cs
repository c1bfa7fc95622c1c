/*
 * Result codes for save operations; NO_ERROR comes first, so it is the default value.
 */
namespace Storybook
{
    public enum SaveResultCode
    {
        NO_ERROR,
        SINGLE_SECTION_SAVED,
        SLOT_SAVED,
        SERIALIZATION_ERROR,
        NO_SPACE,
        NOT_MOUNTED,
        GENERIC_ERROR,
        CORRUPTED,
        NO_DATA,
        SYSTEM_START_FAILED
    }
}
