/*
 * Gives effects a position to follow: the world-space center of mass of the character stored by
 * Init.
 */
using UnityEngine;

namespace Storybook
{
	public class CharacterEffectUpdater : IEffectUpdater
	{
		private Character m_character;

		public void Init(Character character)
		{
			m_character = character;
		}

		public Vector3 GetPosition()
		{
			return m_character.RigidBody.worldCenterOfMass;
		}
	}
}
