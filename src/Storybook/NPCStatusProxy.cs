/*
 * Static lookups that answer NPC questions by delegating to other systems. State comes from the
 * NPC system, and an item counts as unlocked once its linked dialog is finished.
 */
namespace Storybook
{
    public class NPCStatusProxy
    {
        public static Npc.State GetNPCState(ObjectId npcId)
        {
            return NPCSystem.Instance.GetNPCState(npcId);
        }

        public static bool IsNPCUnlockedWithSecondaryId(NPCharacterUI_DB item)
        {
            // An invalid unlock id means no dialog unlocks this item, so it reports locked without
            // asking the dialog system.
            if (item.UnlockedById.IsInvalid())
                return false;

            return DialogSystem.Instance.IsFinished(item.UnlockedById);
        }
    }
}
