/*
 * Puts an NPC into the chosen Npc.State once on state entry. The Npc is resolved through
 * RefreshCache into m_NPC and m_chachedNPCGO. SetState runs only when that lookup succeeds, and
 * the action finishes either way.
 */
using UnityEngine;
using Storybook;
using Storybook.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/NPC")]
    [Tooltip("Set the state of a NPC.")]
    public class SetNPCState : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Npc))]
        [Tooltip("The GameObject with the NPC attached.")]
        public FsmOwnerDefault npcGameObject;

        [Tooltip("The NPC state.")]
        [ObjectType(typeof(Npc.State))]
        public FsmEnum state;

        Npc m_NPC;
        GameObject m_chachedNPCGO;

        public override void Reset()
        {
            base.Reset();
            npcGameObject = null;
        }

        public override void OnEnter()
        {
            var go = Fsm.GetOwnerDefaultTarget(npcGameObject);

            if (this.RefreshCache<Npc>(go, ref m_chachedNPCGO, ref m_NPC))
            {
                // state holds a boxed enum value that the ObjectType attribute limits to Npc.State
                // in the editor.
                m_NPC.SetState((Npc.State)state.Value);
            }

            Finish();
        }
    }
}
