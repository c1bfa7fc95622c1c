/*
 * Represents an NPC on the map and links it to its Character during warm-up. WarmUpAwake takes the
 * character's id, moves this object under the character's parent, renames it and caches the Npc
 * component. The state queries read that cached component, so they need WarmUpAwake to have run.
 * WarmUpUpdate counts the NPC with the NPC map module, marks it rescued when it has been, and then
 * disables the component.
 */
using UnityEngine;

namespace Storybook
{
    public class NpcMapElement : MapElement, IWarmUp
	{
        public Character npcCharacter;

        private Npc m_npcComponent;

        public bool IsNpcInReadyState()
        {
	        Npc.State state = m_npcComponent.GetState();
            // An inactive NPC GameObject answers false whatever its state; the other two state
            // checks work the same way.
            return m_npcComponent.gameObject.activeSelf && state == Npc.State.READY;
        }

        public bool IsNpcInQuestState()
        {
	        Npc.State state = m_npcComponent.GetState();
            return m_npcComponent.gameObject.activeSelf && state == Npc.State.QUEST;
        }

        public bool IsNpcInAccomplishedState()
        {
	        Npc.State state = m_npcComponent.GetState();
            return m_npcComponent.gameObject.activeSelf && state == Npc.State.ACCOMPLISHED;
        }

        public bool IsInLibrary()
        {
            return m_npcComponent.libraryVersion;
        }

        public void WarmUpAwake()
        {
            ElementType = MapElementType.NPC_READY;
            ElementId = npcCharacter.characterId;
            // Reparented next to the character, with a name derived from it.
            transform.parent = npcCharacter.transform.parent;
            gameObject.name = "NpcMapElement_" + npcCharacter.name;

            m_npcComponent = npcCharacter.GetComponent<Npc>();
        }

        public void WarmUpStart()
        {
        }

        public void WarmUpUpdate()
        {
            TSingleton<MapElementNotifier>.Instance.NpcMapModule.AddNpc();
            if (m_npcComponent.HasBeenRescued())
            {
                TSingleton<MapElementNotifier>.Instance.NpcMapModule.SetNpcRescued(ElementId);
            }
            // Once disabled, Unity stops this component's Update calls.
            enabled = false;
        }

        public void WarmUpOnDestroy()
        {
        }
    }
}
