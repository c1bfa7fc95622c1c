/*
 * Attack module backed by an editable list of techniques: InternalSetup initializes each entry,
 * callers fetch one by id, and the started technique is used unchanged. HitOpponent delegates to
 * whichever technique ran last.
 */
using System.Collections.Generic;

namespace Storybook
{

    [System.Serializable] public class SimpleAttack : AttackModule
    {
        public List<AttackTecnique> ListAttacks = new List<AttackTecnique>();

        public override void HitOpponent()
        {
            if (null != LastAttackTecnique)
            {
                CharacterGroup opponentGroup = Character.CharacterGroupManager.GetEnemyGroup(AttackingCharacter);
                LastAttackTecnique.HitOpponent(opponentGroup, AttackingCharacter.GetCharacterSide,
                                    AttackingCharacter.transform, AttackingCharacter.IsBerseker);
            }
        }

        /// <summary>
        /// Linear scan comparing ids with ==. It returns the first match, so a later entry sharing
        /// an id is never found, and null when nothing matches.
        /// </summary>
        public AttackTecnique GetAttackTechnique(ObjectId requestedTechniqueId)
        {            
            for (int i = 0; i < ListAttacks.Count; i++)
            {
                AttackTecnique tecnique = ListAttacks[i];
                if (tecnique.tecniqueId == requestedTechniqueId)
                {
                    return tecnique;
                }
            }
            return null;
        }

        protected override void InternalSetup()
        {
            for (int i = 0; i < ListAttacks.Count; i++)
            {
                ListAttacks[i].InitAttackTechnique();
            }
        }

        protected override AttackTecnique InternalStartTecnique(AttackTecnique attackTecnique)
        {            
            return attackTecnique;
        }
    }
}
