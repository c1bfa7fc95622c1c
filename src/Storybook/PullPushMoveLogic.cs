/*
 * Moves a pull-push formation horizontally each physics step. Pulling away from slot 0's pull side
 * is refused while the far-end character is off the ground. Otherwise, input beyond the dead zone
 * pushes every character along its ground direction unless a wall or a blocked object stands in
 * the way, and marks which characters are pulling. Without movement, grounded characters have
 * their ground-relative speed cancelled.
 */
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class PullPushMoveLogic {
		public float maxAcceleration = 110f;
		public float maxHorizontalSpeed = 5f;
		public float deadZoneThreshold = 0.1f;

		public void FixedUpdate(float horizontal, IFormation formation){
			int charaCount = formation.GetCharacterCount ();
			float horizontalAbs = Mathf.Abs (horizontal);
			PullPushModule fm = (PullPushModule)formation.GetFormationModule ();
			CharaFormationModule moduleCharaLastposition = formation.GetCharaFormationModuleInSlot(0);
			bool moveInvalid = false;
			// E.g. pull side LEFT with input to the right checks the last slot, while pull side
			// RIGHT checks slot 0.
			if (horizontal > deadZoneThreshold && moduleCharaLastposition.PullSide == CharacterSide.LEFT) {
				Character charaLastpoint = formation.GetCharacterInSlot(charaCount-1);
				moveInvalid = !charaLastpoint.IsOnGround;
			} else if (horizontal < deadZoneThreshold && moduleCharaLastposition.PullSide == CharacterSide.RIGHT) {
				Character charaLastpoint = formation.GetCharacterInSlot(0);
				moveInvalid = !charaLastpoint.IsOnGround;
			}
			if (!moveInvalid && horizontalAbs > deadZoneThreshold) {
				bool partiallyOnGround = fm.IsPartiallyOnGround;
				bool isHanging = fm.IsHanging;
				bool isOnWallRight = fm.IsOnWallRight;
				bool isOnWallLeft = fm.IsOnWallLeft;

				bool leftWallBlocked = fm.IsPullPushObjBlockedOnLeft();
				bool rightWallBlocked = fm.IsPullPushObjBlockedOnRight();
				// Equivalent to a logical or of wall contact and the blocked pulled object.
				bool isOnWallLeftOrBlocked = isOnWallLeft ? isOnWallLeft : leftWallBlocked;
				bool isOnWallRightOrBlocked = isOnWallRight ? isOnWallRight : rightWallBlocked;
				float maxHorSpeedWithSign = horizontal * maxHorizontalSpeed;
				for (int i = 0; i < charaCount; i++) {
					Character chara = formation.GetCharacterInSlot (i);
					CharaFormationModule module = formation.GetCharaFormationModuleInSlot(i);
					// A character pulls when the input points away from its pull side.
					module.IsCharaPulling = (module.PullSide == CharacterSide.LEFT && horizontal > 0f) || (module.PullSide == CharacterSide.RIGHT && horizontal < 0f);
					Rigidbody2D chRigidBody = chara.RigidBody;
					Vector2 chVelocity = chRigidBody.velocity;
					float chVelocityMag = chVelocity.sqrMagnitude;
					bool velocityOppositeDir = chVelocity.x * horizontal < 0f;
					Vector2 impulse = Vector2.zero;
					if (!((horizontal < 0f && isOnWallLeftOrBlocked) ||
						(horizontal > 0f && isOnWallRightOrBlocked))) {
						float maxSpeedSqr = maxHorSpeedWithSign * maxHorSpeedWithSign;
						// Compares the squared full velocity, vertical part included, with the
						// squared cap, e.g. input 0.5 and max speed 5 give 6.25.
						if (velocityOppositeDir || chVelocityMag < maxSpeedSqr) {
							impulse = horizontal > 0f ? chara.GroundDirectionRight * maxAcceleration : chara.GroundDirectionLeft * maxAcceleration;
							impulse *= horizontal;
						}
					}
					// Multiplying by mass makes the acceleration the same for every character.
					chRigidBody.AddForce (impulse * chRigidBody.mass);
				}
			} else {
				for (int i = 0; i < charaCount; i++) {
					Character chara = formation.GetCharacterInSlot (i);
					if (chara.IsOnGround) {
						Rigidbody2D chRigidBody = chara.RigidBody;
						Vector2 chVelocity = chara.GroundRelativeSpeed;
						Vector2 charaDir = chVelocity.x < 0f ? chara.GroundDirectionLeft : chara.GroundDirectionRight;
						Vector2 impulse = Vector2.Dot (chVelocity, charaDir) * charaDir;
						// Applied as an impulse scaled by mass, this removes the velocity along
						// the ground in one step.
						chRigidBody.AddForce (- impulse * chRigidBody.mass, ForceMode2D.Impulse);
					}
				}
			}
		}
	}
}
