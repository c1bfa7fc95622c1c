/*
 * Applies horizontal input to every character body of a standard formation on each physics step.
 * With input outside the dead zone it picks a speed cap and an acceleration from the module's
 * state. Per character it then adds velocity along the ground, up a wall while hanging, or in the
 * air, and it clamps speed when the formation is partly grounded. A second pass gives the
 * characters holding a wall a share of the lift that cancels gravity on airborne characters.
 * Without input it removes the ground-relative sliding of the base characters instead. Velocity
 * changes are force times fixedDeltaTime, with no division by mass in the first pass.
 */
using UnityEngine;

namespace Storybook {

    [System.Serializable]
    public class StandardRunLogic {

        public float maxAcceleration = 110.0f;
        public float maxHangAcceleration = 60.0f;
        public float maxHorizontalSpeed = 5.0f;
        public float maxHangHorizontalSpeed = 3.0f;
        public float maxAttackHorizontalSpeed = 2.0f;
        public float maxStunnedHorizontalSpeed = 2.0f;
        public float onAirSpeedMultiplier = 0.8f;
        public float hangGravityPercentageHelper = 0.75f;
        /// <summary>
        /// Input whose magnitude is at or below this counts as no input and goes to the branch that
        /// removes sliding.
        /// </summary>
        public float deadZoneThreshold = 0.1f;

        public void FixedUpdate (float horizontal, StandardFormation formation) {
            // This is the number of base slots; any slot i at or above this count takes its ground
            // and wall state from slot i - slotSize.
            int slotSize = formation.standardConfiguration.GetBaseCharaCount ();
            float absHorizontal = Mathf.Abs (horizontal);
            StandardModule standardModule = formation.GetFormationModule () as StandardModule;
            bool stunned = standardModule.IsStunned ();

            if (absHorizontal > deadZoneThreshold) {
                bool partialOGround = standardModule.IsPartiallyOnGround;
                bool hanging = standardModule.IsHanging;
                bool onWallR = standardModule.IsOnWallRight;
                bool onWallL = standardModule.IsOnWallLeft;
                bool attacking = standardModule.IsPerformingAttack ();

                // Later checks override earlier ones, so the cap's priority is stunned, then
                // hanging, then attacking. Attacking while hanging caps at 3, and stunned caps at
                // 2 in every case.
                float maxSpeed = attacking ? maxAttackHorizontalSpeed : maxHorizontalSpeed;
                maxSpeed = hanging ? maxHangHorizontalSpeed : maxSpeed;
                maxSpeed = stunned ? maxStunnedHorizontalSpeed : maxSpeed;

                // This is the target speed for the input: horizontal 0.5 with cap 5 gives 2.5.
                // Ground acceleration is added only while the body is slower than this along the
                // ground or is moving against the input.
                float cmp = horizontal * maxSpeed;
                float acceleration = hanging ? maxHangAcceleration : maxAcceleration;

                int onWallCharaCount = 0;
                int notOnGroundCharaCount = 0;
                Vector2 counterForce = Vector2.zero;

                
                int characterCount = formation.GetCharacterCount ();
                for (int i = 0; i < characterCount; i++) {
                    Character charaInSlot = formation.GetCharacterInSlot (i);
                    Rigidbody2D rigidBody = charaInSlot.RigidBody;

                    Vector2 speed = rigidBody.velocity;

                    // The ground direction follows the sign of the current x velocity, and dot is
                    // the velocity along that direction.
                    Vector2 direction = (speed.x > 0.0f) ? charaInSlot.GroundDirectionRight : charaInSlot.GroundDirectionLeft;

                    float dot = Vector2.Dot (direction, speed);

                    // True when the x velocity and the input have opposite signs; such bodies are
                    // accelerated whatever their speed in the ground and air branches.
                    bool counterPush = (speed.x * horizontal) < 0.0f;

                    Vector2 airSpeed = speed;
                    Vector2 totForce = Vector2.zero;

                    Character checkingChara = charaInSlot;
                    // With slotSize 3, slot 4 checks slot 1. Only one step down is taken, so slot
                    // 7 checks slot 4.
                    if (i >= slotSize) {
                        int checkingIndex = i - slotSize;
                        checkingChara = formation.GetCharacterInSlot (checkingIndex);
                    }

                    // When the formation is partly grounded, each body's x speed is clamped to the
                    // cap: -7 with cap 5 becomes -5, and dot is recomputed from the clamped
                    // velocity.
                    if (partialOGround) {
                        float currentBaseSpeed = speed.x;
                        float currentDirection = Mathf.Sign (currentBaseSpeed);
                        if (currentDirection * currentBaseSpeed > maxSpeed) {
                            speed.Set (currentDirection * maxSpeed, speed.y);
                            rigidBody.velocity = speed;
                            dot = Vector2.Dot (direction, speed);
                        }
                    }

                    // The ground push applies only when the checked character is grounded and the
                    // formation is not against a wall in the input direction; the push is scaled
                    // by the input value.
                    if (checkingChara.IsOnGround && !(horizontal < 0.0f && onWallL) && !(horizontal > 0.0f && onWallR)) {
                        if (counterPush || Mathf.Abs (dot) < Mathf.Abs (cmp)) {
                            totForce = (horizontal > 0.0f) ? charaInSlot.GroundDirectionRight * acceleration : charaInSlot.GroundDirectionLeft * acceleration;
                            totForce *= horizontal;
                        }
                    } else if (hanging && (horizontal < 0.0f && charaInSlot.IsOnWallLeft || horizontal > 0.0f && charaInSlot.IsOnWallRight)) {
                        onWallCharaCount++;
                        if (speed.y < Mathf.Abs (cmp)) {
                            totForce = absHorizontal * maxAcceleration * Vector2.up;
                        }
                    } else if (!partialOGround && !(horizontal < 0.0f && onWallL) && !(horizontal > 0.0f && onWallR)) {
                        if (!stunned) {
                            airSpeed.x = horizontal * onAirSpeedMultiplier * maxHorizontalSpeed;
                            if (counterPush || Mathf.Abs (speed.x) < Mathf.Abs (airSpeed.x)) {
                                totForce.Set (horizontal * onAirSpeedMultiplier * maxAcceleration, 0.0f);
                            }
                        }
                    }

                    rigidBody.velocity += totForce * Time.fixedDeltaTime;
                    // An airborne body of a partly grounded formation that touches no wall adds
                    // the force that cancels its weight: mass 1, gravityScale 1 and gravity -9.81
                    // add 9.81 upward.
                    if (partialOGround && !charaInSlot.IsOnGround && !charaInSlot.IsOnWallLeft && !charaInSlot.IsOnWallRight) {
                        notOnGroundCharaCount++;
                        counterForce -= Physics2D.gravity * rigidBody.gravityScale * rigidBody.mass;
                    }
                }

                // The summed lift is split over the wall count from the first pass and is applied
                // to each body whose checked character grips a wall in the input direction. For
                // example, two such airborne bodies and one wall body give 19.62 upward, divided
                // by that body's mass and multiplied by the step. Nothing is applied unless both
                // counts are above zero.
                if (notOnGroundCharaCount > 0 && onWallCharaCount > 0) {
                    counterForce /= onWallCharaCount;
                    for (int i = 0; i < characterCount; i++) {
                        Character charaInSlot = formation.GetCharacterInSlot (i);

                        Character checkingChara = charaInSlot;
                        if (i >= slotSize) {
                            int checkingIndex = i - slotSize;
                            checkingChara = formation.GetCharacterInSlot (checkingIndex);
                        }
                        Rigidbody2D rigidBody = charaInSlot.RigidBody;
                        if (partialOGround && !checkingChara.IsOnGround) {
                            if ((horizontal < 0.0f && checkingChara.IsOnWallLeft || horizontal > 0.0f && checkingChara.IsOnWallRight)) {
                                Vector2 addForce = counterForce / rigidBody.mass;
                                rigidBody.velocity += addForce * Time.fixedDeltaTime;
                            }
                        }
                    }
                }
            } else if (!stunned) {
                // Removes the speed component along the ground direction when there is no input
                // As example, if floor rotation angle is 45°, the character horizontal speed is modified
                for (int i = 0; i < slotSize; i++) {
                    Character charaInSlot = formation.GetCharacterInSlot (i);
                    if (charaInSlot.IsOnGround) {
                        Vector2 relativeSpeed = charaInSlot.GroundRelativeSpeed;
                        Vector2 direction = (relativeSpeed.x < 0.0f) ? charaInSlot.GroundDirectionLeft : charaInSlot.GroundDirectionRight;

                        // Only base slots are processed. A relative speed of (2, 2) on a 45° floor
                        // with direction (0.707, 0.707) gives a dot of 2.83 and a projection of
                        // (2, 2), so all sliding along the floor is removed.
                        Vector2 realativeSpeedProjection = Vector2.Dot (relativeSpeed, direction) * direction;

                        Rigidbody2D rigidBody = charaInSlot.RigidBody;
                        rigidBody.velocity -= realativeSpeedProjection;
                    }
                }
            }
        }
    }
}
