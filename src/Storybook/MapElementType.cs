/*
 * Kinds of map element, with NPC states split into ready, quest and accomplished.
 */
namespace Storybook
{
    [System.Serializable]
    public enum MapElementType
    {
        NPC_READY,
        CHEST,
        CHECKPOINT,
        PORTAL,
        NPC_QUEST,
        NPC_ACCOMPLISHED
    }
}
