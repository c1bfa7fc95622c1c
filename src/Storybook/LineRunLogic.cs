/*
 * Applies horizontal run control to every character of a line formation each physics step. Input
 * outside the dead zone accelerates characters up to a speed cap chosen by formation state.
 * Grounded characters accelerate along the ground, characters pressed into a wall below the
 * formation are pushed upward, and characters move sideways at a reduced rate when the whole
 * formation is airborne. Characters without contact below the formation contribute a
 * counter-gravity lift that is shared among the hopping characters. Input inside the dead zone
 * removes grounded characters' velocity along the ground unless the formation is stunned.
 */
using System;
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class LineRunLogic {
		public float maxAcceleration = 110f;
		public float maxHangAcceleration = 60f;
		public float maxHorizontalSpeed = 5f;
		public float maxHangHorizontalSpeed = 3f;
		public float maxAttackHorizontalSpeed = 2f;
		public float maxStunnedHorizontalSpeed = 2f;
		public float onAirSpeedMultiplier = 0.8f;
		public float deadZoneThreshold = 0.1f;
		public float liftUpThreshold = 0.4f;

		public void FixedUpdate(float horizontal, IFormation formation){
			int charaCount = formation.GetCharacterCount ();
			float horizontalAbs = Mathf.Abs (horizontal);
			LineModule fm = (LineModule)formation.GetFormationModule ();
			bool isStunned = fm.IsStunned ();
			if (horizontalAbs > deadZoneThreshold) {
				bool partiallyOnGround = fm.IsPartiallyOnGround;
				bool isHanging = fm.IsHanging;
				bool isOnWallRight = fm.IsOnWallRight;
				bool isOnWallLeft = fm.IsOnWallLeft;
				bool isPerformingAttack = fm.IsPerformingAttack ();
				// Cap precedence: stunned overrides hanging, which overrides attacking, which
				// overrides the normal speed.
				float maxUsedHorizontalSpeed = isPerformingAttack ? maxAttackHorizontalSpeed : maxHorizontalSpeed;
				maxUsedHorizontalSpeed = isHanging ? maxHangHorizontalSpeed : maxUsedHorizontalSpeed;
				maxUsedHorizontalSpeed = isStunned ? maxStunnedHorizontalSpeed : maxUsedHorizontalSpeed;

				float maxHorSpeedWithSign = horizontal * maxUsedHorizontalSpeed;
				float maxUsedAcceleration = isHanging ? maxHangAcceleration : maxAcceleration;
				int charaHoppingCount = 0;
				int charaCountWithoutContact = 0;
				Vector2 maxLiftUpForce = Vector2.zero;
				for (int i = 0; i < charaCount; i++) {
					Character chara = formation.GetCharacterInSlot (i);
					Rigidbody2D chRigidBody = chara.RigidBody;
					Vector2 chVelocity = chRigidBody.velocity;
					Vector2 charaGroundDir = chVelocity.x > 0f ? chara.GroundDirectionRight : chara.GroundDirectionLeft;
					float charaHorVelocity = Vector2.Dot (charaGroundDir, chVelocity);
					bool velocityOppositeDir = chVelocity.x * horizontal < 0f;
					Vector2 impulse = Vector2.zero;
					if (partiallyOnGround) {
						float chVelocityX = chVelocity.x;
						float sign = Mathf.Sign (chVelocityX);
						// E.g. velocity.x -7 with a cap of 5 is clamped to -5, and the
						// ground-projected speed is recomputed from the clamped velocity.
						if (sign * chVelocityX > maxUsedHorizontalSpeed) {
							chVelocity.Set (sign * maxUsedHorizontalSpeed, chVelocity.y);
							chRigidBody.velocity = chVelocity;
							charaHorVelocity = Vector2.Dot (charaGroundDir, chVelocity);
						}
					}

					if (chara.IsOnGround) {
						// Grounded characters accelerate while moving against the input or slower
						// along the ground than the input-scaled cap, e.g. input 0.5 with cap 5
						// accelerates below 2.5.
						if (velocityOppositeDir ||
							Math.Abs (charaHorVelocity) < Math.Abs (maxHorSpeedWithSign)) {
							impulse = horizontal > 0f ? chara.GroundDirectionRight * maxUsedAcceleration : chara.GroundDirectionLeft * maxUsedAcceleration;
							impulse *= horizontal;
						}

					} else {
						if (partiallyOnGround){
							if ((horizontal < 0f && chara.IsOnWallLeft)||(horizontal > 0f && chara.IsOnWallRight)){ //If character is in wall
								Vector2 chPos = chRigidBody.position;
								if (chPos.y < fm.GetOnGroundMaxYCoordinate){ //If character is below the formation
									// Only strong enough input counts a wall-pressed character as
									// hopping for the lift-up sharing.
									if (horizontalAbs > liftUpThreshold){
										charaHoppingCount ++;
										// Lift applies only while upward velocity stays below the
										// input-scaled cap, e.g. with cap 5 and input 1 the lift
										// stops once the character rises at 5.
										if (chVelocity.y < Mathf.Abs (maxHorSpeedWithSign)){ // If falling faster than the horizontal speed, don't lift up
											impulse = horizontalAbs * maxAcceleration * Vector2.up;
										}
									}	
								}
							}
						}
						if (!partiallyOnGround) { //If formation is completely on air
							if (!((horizontal < 0f && isOnWallLeft) || (horizontal > 0f && isOnWallRight))) { // If formation is NOT in wall
								if (!isStunned) { // If character is NOT stunned
									// E.g. input 1, multiplier 0.8 and max speed 5 give an
									// airborne target of 4.
									float usedSpeed = horizontal * onAirSpeedMultiplier * maxHorizontalSpeed;
									if (velocityOppositeDir || Mathf.Abs (chVelocity.x) < Mathf.Abs (usedSpeed)) {
										impulse.Set (horizontal * onAirSpeedMultiplier * maxAcceleration, 0);
									}
								}
							}
						}
					}

					// The impulse is added as an acceleration over one step, independent of mass.
					chRigidBody.velocity += impulse * Time.fixedDeltaTime;

					//Calculate lift up force due to bro gravity
					if (partiallyOnGround && !chara.IsOnGround && !chara.IsOnWallLeft && !chara.IsOnWallRight) { //get counter gravity impulse	
						if (chRigidBody.position.y < fm.GetOnGroundMaxYCoordinate) {
							charaCountWithoutContact ++;
							// Accumulates the weight of each contactless character below the
							// formation, negated so it points against gravity.
							maxLiftUpForce -= (chRigidBody.gravityScale * Physics2D.gravity) * chRigidBody.mass;
						}
					}
				}

				//logic for uphill: distribute the lift up force between the hopping characters only!
				if (charaCountWithoutContact > 0 && charaHoppingCount > 0) {
					float normFactor = (float)charaHoppingCount;
					// E.g. two contactless characters of mass 1 under gravity -9.81 sum to 19.62
					// upward; with two hopping characters each receives 9.81.
					maxLiftUpForce /= normFactor;
					for (int i = 0; i < charaCount; i++) {
						Character chara = formation.GetCharacterInSlot (i);
						Rigidbody2D chRigidBody = chara.RigidBody;
						if (partiallyOnGround && !chara.IsOnGround) { //get counter gravity impulse	
							if ((horizontal < 0f && chara.IsOnWallLeft) || (horizontal > 0f && chara.IsOnWallRight)) { //If character is in wall
								// Dividing by mass turns the shared force into this character's
								// acceleration. It is applied to every off-ground character
								// pressed into the wall in the input direction.
								Vector2 uphillForce = maxLiftUpForce / chRigidBody.mass;
								chRigidBody.velocity += uphillForce * Time.fixedDeltaTime;
							}
						}
					}
				}
			} else if (!isStunned) {
				for (int i = 0; i < charaCount; i++) {
					Character chara = formation.GetCharacterInSlot (i);
					if (chara.IsOnGround) {
						Vector2 chVelocity = chara.GroundRelativeSpeed;
						Vector2 charaDir = chVelocity.x < 0f ? chara.GroundDirectionLeft : chara.GroundDirectionRight;
						// Projects the ground-relative speed onto the ground direction;
						// subtracting it stops the character sliding along the ground.
						Vector2 impulse = Vector2.Dot (chVelocity, charaDir) * charaDir;
						Rigidbody2D chRigidBody = chara.RigidBody;
						chRigidBody.velocity -= impulse;
					}
				}
			}
		}
	}
}
