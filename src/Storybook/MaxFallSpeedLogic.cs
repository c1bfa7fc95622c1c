/*
 * Caps each character's downward speed at maxFallSpeed by adding an upward impulse during physics
 * steps.
 */
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class MaxFallSpeedLogic {
		public float maxFallSpeed = 20f;

		[System.NonSerialized]
		Vector2 m_maxFallImpulse = new Vector2 ();

		public void FixedUpdate(IFormation formation){
			int charaCount = formation.GetCharacterCount ();
			for (int i = 0; i < charaCount; i++) {
				Character chara = formation.GetCharacterInSlot (i);
				Rigidbody2D chRigidBody = chara.RigidBody;
				Vector2 velocity = chRigidBody.velocity;
				if (velocity.y < -maxFallSpeed) {
					// E.g. velocity.y -25 with maxFallSpeed 20 gives a change of 5, and multiplied
					// by mass the impulse leaves velocity.y at exactly -20.
					m_maxFallImpulse.Set (0f, -maxFallSpeed - chRigidBody.velocity.y);
					chRigidBody.AddForce (m_maxFallImpulse * chRigidBody.mass, ForceMode2D.Impulse);
				}
			}
		}
	}
}
