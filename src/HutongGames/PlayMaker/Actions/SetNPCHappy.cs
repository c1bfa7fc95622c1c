/*
 * Marks an NPC happy. OnEnter resolves the Npc through RefreshCache into m_NPC and does not
 * finish. The first OnUpdate then sets IsHappy to true and finishes, so the flag is written on the
 * first update rather than on entry.
 */
using UnityEngine;
using Storybook;
using Storybook.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/NPC")]
    [Tooltip("Set the NPC happy flag.")]
    public class SetNPCHappy : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Npc))]
        [Tooltip("The GameObject with the NPC attached.")]
        public FsmOwnerDefault npcGameObject;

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
            this.RefreshCache<Npc>(go, ref m_chachedNPCGO, ref m_NPC);
        }

        public override void OnUpdate()
        {
            // Reads m_NPC exactly as OnEnter left it.
            m_NPC.IsHappy = true;
            Finish();
        }
    }
}
