/*
 * Keeps two registries of characters, one for each of the groups BRIGADE and OTHER, keyed by Unity
 * instance ID, and tells which registry holds a character's opponents. Characters of any other
 * group are ignored when adding or removing.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

namespace Storybook
{
	public class CharacterGroupManager
	{
		private Dictionary<int, Character > m_characterGroupBrigade = new Dictionary<int, Character >() ;
		private Dictionary<int, Character> m_characterGroupOther = new Dictionary<int, Character >() ;

		/// <summary>
		/// Adding the same character twice overwrites its entry, so a registry never holds
		/// duplicates.
		/// </summary>
		public void AddToEnemyTargetSet( Character chara )
		{
			switch (chara.characterGroup)
			{
				case CharacterGroup.BRIGADE :
				{
					AddCharacterToGroup( chara, m_characterGroupBrigade ) ;
					break ;
				}

				case CharacterGroup.OTHER :
				{
					AddCharacterToGroup( chara, m_characterGroupOther ) ;
					break ;
				}

				default: break ;
			}
		}

		/// <summary>
		/// Looks only in the dictionary for the character's current group, so a character whose
		/// group changed after it was added stays where it was; an absent ID is a no-op.
		/// </summary>
		public void RemoveFromEnemyTargetSet( Character chara )
		{
			switch (chara.characterGroup)
			{
				case CharacterGroup.BRIGADE :
				{
					RemoveCharacterFromGroup( chara, m_characterGroupBrigade ) ;
					break ;
				}

				case CharacterGroup.OTHER :
				{
					RemoveCharacterFromGroup( chara, m_characterGroupOther ) ;
					break ;
				}

				default: break ;
			}
		}

		/// <summary>
		/// Unknown groups fall back to BRIGADE here, while GetTargetEnemySet returns null for them.
		/// </summary>
		public CharacterGroup GetEnemyGroup( Character chara )
		{
			switch (chara.characterGroup)
			{
				case CharacterGroup.BRIGADE : return CharacterGroup.OTHER ;
				case CharacterGroup.OTHER : return CharacterGroup.BRIGADE ;
				default : return CharacterGroup.BRIGADE ;
			}
		}

		/// <summary>
		/// Returns the live dictionary itself, so later adds and removes show through it.
		/// </summary>
		public Dictionary<int, Character> GetTargetEnemySet( Character chara )
		{
			switch (chara.characterGroup)
			{
				case CharacterGroup.BRIGADE : return m_characterGroupOther ;
				case CharacterGroup.OTHER : return m_characterGroupBrigade ;
				default: return null ;
			}
		}

		private void AddCharacterToGroup( Character charaToAdd, Dictionary<int, Character > group )
		{
			group[charaToAdd.GetInstanceID()] = charaToAdd ;
		}

		private void RemoveCharacterFromGroup( Character charaToRemove, Dictionary<int, Character > group )
		{
			bool removed = group.Remove( charaToRemove.GetInstanceID() ) ;
		}
	}
}
