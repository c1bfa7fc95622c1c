/*
 * Sets a Character's IsInvulnerable flag to invulnerable on state entry. When revertOnExit is
 * checked, it writes the opposite value on exit. Both steps resolve the Character through
 * RefreshCache with the same m_chachedCharaGO and m_character fields. Entry always finishes the
 * action, whether or not the lookup succeeded.
 */
using UnityEngine;
using Storybook;
using Storybook.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Enemies")]
    [Tooltip("Set the invulnerable state of a character.")]
    public class SetCharacterInvulnerable : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Character))]
        [Tooltip("The GameObject with the Character attached.")]
        public FsmOwnerDefault charaGameObject;

        [Tooltip("If checked set the invulnerable state on enter.")]
        public FsmBool invulnerable;

        [Tooltip("If checked set the invulnerable state on exit using the opposite value used on enter.")]
        public FsmBool revertOnExit;

        protected Character m_character;
        protected GameObject m_chachedCharaGO;

        public override void Reset()
        {
            base.Reset();
            charaGameObject = null;
            invulnerable = false;
            revertOnExit = false;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(charaGameObject);

            if (this.RefreshCache<Character>(go, ref m_chachedCharaGO, ref m_character))
            {
                m_character.IsInvulnerable = invulnerable.Value;
            }
            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();

            // Only the revert step runs on exit; it resolves the target again instead of trusting
            // the entry result.
            if(revertOnExit.Value)
            {
                GameObject go = Fsm.GetOwnerDefaultTarget(charaGameObject);

                if (this.RefreshCache<Character>(go, ref m_chachedCharaGO, ref m_character))
                {
                    // Writes the negation of the entry value, not the value the character had
                    // before entry. With invulnerable false on entry, exit makes the character
                    // invulnerable.
                    m_character.IsInvulnerable = !invulnerable.Value;
                }
            }
        }
    }
}
