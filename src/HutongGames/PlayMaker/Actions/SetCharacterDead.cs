/*
 * Kills a character once on state entry. It resolves the Character on the chosen GameObject
 * through RefreshCache, using the m_chachedCharaGO and m_character pair. It then calls SetDead
 * with CRITICAL or NORMAL according to criticalDeath, and finishes whether or not the lookup
 * succeeded.
 */
using UnityEngine;
using Storybook;
using Storybook.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Enemies")]
    [Tooltip("Change the state of a character to death")]
    public class SetCharacterDead : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Character))]
        [Tooltip("The GameObject with the Character attached")]
        public FsmOwnerDefault charaGameObject;

        [Tooltip("If checked set the death as critical")]
        public FsmBool criticalDeath;

        /// <summary>
        /// Cache pair filled through RefreshCache; the fields persist across entries of the state.
        /// </summary>
        protected Character m_character;
        protected GameObject m_chachedCharaGO;

        public override void Reset()
        {
            base.Reset();
            charaGameObject = null;
            criticalDeath = false;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(charaGameObject);

            if (this.RefreshCache<Character>( go, ref m_chachedCharaGO, ref m_character ))
            {
                if (criticalDeath.Value)
                {
                    m_character.SetDead(DeathType.CRITICAL);
                }
                else
                {
                    m_character.SetDead(DeathType.NORMAL);
                }
            }
            else
            {
                // Only logged: no death is applied, and Finish below still runs.
                Debug.LogError("SetCharacterDead cannot refresh chara cache!");
            }
            Finish();
        }
    }
}
