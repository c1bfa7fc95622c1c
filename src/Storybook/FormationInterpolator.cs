/*
 * Drives a brigade's characters from wherever they are into the slots of a newly activated
 * formation by steering their 2D rigidbodies each physics step, then snaps them into place, fires
 * onInterpolationCompleted and disables itself. SetupInterpolator must size the start-angle array,
 * and ApplyParameters must set the easing type before Start resolves the easing function.
 * StartInterpolation then records the formation, the characters, the start position and the start
 * angles, and enables the component. Until timeToInterpolate has elapsed, FixedUpdate reads slot
 * targets from the formation configuration, first gathering characters at the formation position
 * and then spreading them to their own slots.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine.Events;

namespace Storybook
{


    // Simple movement applied directly on physic layer
    // The normal behaviour will be activated only after the interpolation is completed
    // If GameObject is the same of formations (only one rigidbody) the movement is directly applied to the rigidbody
    public class FormationInterpolator : MonoBehaviour
    {

        public delegate void InterpolationCompleted();


        /// <summary>
        /// Invoked once from FixedUpdate on the step the interpolation finishes, just before the
        /// component disables itself.
        /// </summary>
        public InterpolationCompleted onInterpolationCompleted;

        /// <summary>
        /// Read only in Start to resolve m_ease, so later ApplyParameters calls do not change the
        /// easing in use.
        /// </summary>
        DTEasingFunctions.Functions m_easingType;

        /// <summary>
        /// Multiplies the steering velocity during the clump phase; with 1, each step closes the
        /// gap at the pace needed to arrive as the phase ends.
        /// </summary>
        float m_clumpFactor;

        /// <summary>
        /// Fraction of timeToInterpolate, compared against the eased progress, during which every
        /// character heads for the formation position itself rather than for its own slot.
        /// </summary>
        float m_clumpTimePercentage;

        /// <summary>
        /// Scales each rigidbody's own drag in the manual damping applied in FixedUpdate.
        /// </summary>
        float m_dragMultiplier;

        FormationInterpolatorRuntimeParameters m_runtimeParameter;


        // No interpolation
        bool m_noInterpolation;

        // Easing function
        DTEasingFunctions.EasingFunc m_ease;
        IFormation m_formation;

        IFormationConfiguration m_formationConfiguration;
        List<Character> m_characterList;

        /// <summary>
        /// Rotation of each character's rigidbody captured by StartInterpolation, indexed like the
        /// character list; allocated by SetupInterpolator, which must be given at least as many
        /// entries as there are characters.
        /// </summary>
        float[] m_startAngle;
        /// <summary>
        /// Formation position at start, used as the target when updateFormationPosition is off so
        /// that the target stays fixed.
        /// </summary>
        Vector2 m_startFormationPosition;

        /// <summary>
        /// Seconds since StartInterpolation, advanced by fixedDeltaTime at the end of each unpaused
        /// step.
        /// </summary>
        float m_time;


        void Start()
        {
            m_ease = DTEasingFunctions.GetEasingFunction(m_easingType);
        }

        void FixedUpdate()
        {
            // Returns before m_time advances, so a pause also freezes the interpolation clock.
            if (m_formation.GetFormationManager().brigade.IsPaused)
                return;
            Vector2 formationPos = m_startFormationPosition;
            if (m_runtimeParameter.updateFormationPosition)
                formationPos = m_formationConfiguration.GetFormationPosition();


            // Fix a pivot problem with formations that rotates around their transform
            // Formations are rotating around their gameObject pivot (that is not in the center of the sprites and slot objects)
            // The found solution is to translate the formation against to its pivot.
            bool rotateCharaPositions = m_formationConfiguration.RotateCharaPositionOnActivation();
            // Average ground angle in degrees of the grounded characters, used to tilt slot
            // offsets to the slope; 0 when rotation is off.
            float formationAngle = !rotateCharaPositions ? 0 : m_formation.GetAvgCharaGroundAngle();

            if (m_time < m_runtimeParameter.timeToInterpolate)
            {
                // Progress is eased by mapping it onto 0..timeToInterpolate and dividing back;
                // with a linear ease, m_time 0.25 in a 1 second interpolation gives nextPercentage
                // 0.25.
                float percentage = m_time / m_runtimeParameter.timeToInterpolate;
                float nextTime = m_ease(0, m_runtimeParameter.timeToInterpolate, percentage);
                float nextPercentage = nextTime / m_runtimeParameter.timeToInterpolate;

                bool applyGravity = m_runtimeParameter.applyGravityCorrection;

                // Gravity is added by hand only while no character is grounded; a single grounded
                // character turns it off for the whole formation this step.
                for (int i = 0; i < m_characterList.Count; i++)
                {
                    if (m_characterList[i].IsOnGround)
                    {
                        applyGravity = false;
                        break;
                    }
                }

                for (int i = 0; i < m_characterList.Count; i++)
                {
                    Character chara = m_characterList[i];
                    Rigidbody2D charaRb = chara.RigidBody;

                    PositionCharacterData positionData = m_formationConfiguration.GetPositionCharaData(i, formationPos);
                    Vector3 positionPosition = positionData.position;
                    if (rotateCharaPositions)
                        positionPosition = Quaternion.Euler(0f,0f,formationAngle) * positionPosition;

                    Vector2 charaFormationLocalPosition = positionPosition + m_formationConfiguration.GetFormationPositionOffset();

                    float angle = positionData.rotation.eulerAngles.z;
                    float startAngle = m_startAngle[i];
                    RotationSide rotationBehaviour = positionData.rotationBehaviour;
                    // The target angle is adjusted relative to the start angle by the slot's
                    // rotation behaviour before easing between the two.
                    angle = MathUtility.GetAngleUsingBehaviourDegree(startAngle, angle, rotationBehaviour);

                    Vector2 finalPosition = Vector2.zero;
                    Vector2 velocityPosition = Vector2.zero;

                    float clumpTime = 1;
                    float timeSpan = 0;
                    // Clump phase: until the eased progress reaches m_clumpTimePercentage, all
                    // characters steer toward the formation position, with the time measured to
                    // the end of that phase; afterwards each steers to its own slot with the time
                    // left in the whole interpolation. Example: timeToInterpolate 1, clump 0.3 and
                    // nextTime 0.1 give a timeSpan of 0.2.
                    if (nextPercentage < m_clumpTimePercentage)
                    {
                        velocityPosition = formationPos;
                        clumpTime = m_clumpFactor;
                        timeSpan = m_runtimeParameter.timeToInterpolate * m_clumpTimePercentage - nextTime;
                    }
                    else
                    {
                        velocityPosition = formationPos + charaFormationLocalPosition;
                        timeSpan = m_runtimeParameter.timeToInterpolate - nextTime;
                    }

                    float nextAngle = m_ease(startAngle, angle, nextPercentage);
                    nextAngle = MathUtility.NormalizeAngleDegree(nextAngle);
                    charaRb.rotation = nextAngle;

                    Vector2 deltaPos = velocityPosition - charaRb.position;
                    // Clamped to one physics step so the division never uses zero or a negative
                    // span; at the clamp, with clump factor 1, the step covers the whole remaining
                    // gap. Example: a gap of (2,0) over 0.2 s gives velocity (10,0), which moves
                    // 0.2 units in a 0.02 s step.
                    timeSpan = Mathf.Max(Time.fixedDeltaTime, timeSpan);
                    Vector2 velocity = (deltaPos / timeSpan) * clumpTime;
                    Vector2 deltaPosFixedUpdate = velocity * Time.fixedDeltaTime;
                    finalPosition = charaRb.position + deltaPosFixedUpdate;

                    Vector2 characterVelocity = charaRb.velocity;

                    // Applied only when the character itself is airborne but the formation counts
                    // as grounded, softening how much of the into-ground velocity is removed.
                    const float SLOPE_FRICTION_CORRECTION = 0.8f;
                    if (applyGravity)
                    {
                        characterVelocity += Physics2D.gravity * charaRb.gravityScale * Time.fixedDeltaTime;
                    }

                    bool onGround = (chara.IsOnGround || m_formation.IsFormationOnGround());
                    if (onGround)
                    {
                        float slopeMultiplier = !chara.IsOnGround ? SLOPE_FRICTION_CORRECTION : 1f;
                        Vector2 relevantNormal = characterVelocity.x > 0 ? chara.GroundNormalRight : chara.GroundNormalLeft;
                        // Cancels only the velocity pointing into the ground along the normal on
                        // the side of travel, then damps 10% of the component along the ground
                        // direction.
                        float fallVelNormal = Vector2.Dot(characterVelocity, relevantNormal);
                        if (fallVelNormal < 0)
                            characterVelocity -= fallVelNormal * relevantNormal * slopeMultiplier;

                        Vector2 relevantDirection = characterVelocity.x < 0 ? chara.GroundDirectionLeft : chara.GroundDirectionRight;
                        float fallVelTang = Vector2.Dot(characterVelocity, relevantDirection);
                        Vector2 fallVelTangVec = (fallVelTang * relevantDirection);
                        characterVelocity -= 0.1f * fallVelTangVec;
                    }

                    // Per-step damping factor, clamped at zero so it never reverses velocity;
                    // dragMultiplier 2, drag 5 and a 0.02 s step give 0.8.
                    float multipliedDrag = Mathf.Max(1 - m_dragMultiplier * charaRb.drag * Time.fixedDeltaTime, 0f);
                    characterVelocity = multipliedDrag * characterVelocity;


                    // The steered step plus the remaining physical velocity goes through
                    // MovePosition, while the velocity is still stored so physics keeps it for the
                    // next step.
                    if (!m_runtimeParameter.dontInterpolatePosition)
                    {
                        Vector2 positionInterpolationDelta = characterVelocity * Time.fixedDeltaTime;
                        Vector2 newPosition = finalPosition + positionInterpolationDelta;
                        charaRb.MovePosition(newPosition);
                    }
                    charaRb.velocity = characterVelocity;
                }

                if (!m_runtimeParameter.dontInterpolatePosition)
                {
                    // Additional bodies are placed at the formation position plus the configured
                    // offset, matching the offset added to each slot.
                    formationPos += (Vector2)m_formationConfiguration.GetFormationPositionOffset();
                    m_formationConfiguration.MoveAdditionalBodiesToStartPosition(formationPos);
                }
            }
            else
            {
                // Interpolation is completed

                for (int i = 0; i < m_characterList.Count; i++)
                {
                    Character chara = m_characterList[i];

                    PositionCharacterData positionData = m_formationConfiguration.GetPositionCharaData(i, formationPos);
                    Vector3 positionPosition = positionData.position;
                    if (rotateCharaPositions)
                        positionPosition = Quaternion.Euler(0f, 0f, formationAngle) * positionPosition;

                    Vector2 charaFormationLocalPosition = positionPosition + m_formationConfiguration.GetFormationPositionOffset();
                    Vector2 charaFormationPosition = formationPos + charaFormationLocalPosition;

                    Rigidbody2D charaRb = chara.RigidBody;
                    // Set when timeToInterpolate was shorter than a physics step; the character is
                    // then teleported through its transform instead of MovePosition.
                    if (m_noInterpolation)
                    {
                        charaRb.transform.position = charaFormationPosition;
                    }
                    else
                    {
                        if (!m_runtimeParameter.dontInterpolatePosition)
                        {
                            charaRb.MovePosition(charaFormationPosition);
                        }

                        // The final step cancels only the into-ground velocity, without the slope
                        // factor or tangential damping, then applies the same drag.
                        Vector2 characterVelocity = charaRb.velocity;
                        bool onGround = (chara.IsOnGround || m_formation.IsFormationOnGround());
                        if (onGround)
                        {
                            Vector2 relevantNormal = characterVelocity.x > 0 ? chara.GroundNormalRight : chara.GroundNormalLeft;
                            float fallVelNormal = Vector2.Dot(characterVelocity, relevantNormal);
                            if (fallVelNormal < 0)
                                characterVelocity -= fallVelNormal * relevantNormal;
                        }
                        float multipliedDrag = Mathf.Max(1 - m_dragMultiplier * charaRb.drag * Time.fixedDeltaTime, 0f);
                        characterVelocity = multipliedDrag * characterVelocity;
                        charaRb.velocity = characterVelocity;

                    }
                    // Rotation snaps to the slot rotation in both completion cases.
                    charaRb.transform.rotation = positionData.rotation;
                }

                if (!m_runtimeParameter.dontInterpolatePosition)
                {
                    Vector2 offset = m_formationConfiguration.GetFormationPositionOffset();
                    formationPos += offset;
                    m_formationConfiguration.MoveAdditionalBodiesToStartPosition(formationPos);
                }

                if(onInterpolationCompleted != null)
                    onInterpolationCompleted();

                // Disabling stops further FixedUpdate calls until StartInterpolation enables the
                // component again.
                enabled = false;
            }
            m_time += Time.fixedDeltaTime;
        }

        public void StartInterpolation(IFormation formation, List<Character> characterList, FormationInterpolatorRuntimeParameters runtimeParameters)
        {
            m_runtimeParameter = runtimeParameters;

            m_formation = formation;
            m_formationConfiguration = formation.GetFormationConfiguration();
            // The list is kept by reference, and index i must match slot i of the configuration
            // and m_startAngle[i].
            m_characterList = characterList;

            m_startFormationPosition = m_formationConfiguration.GetFormationPosition();

            for (int i = 0; i < characterList.Count; i++)
            {
                Character chara = m_characterList[i];
                Rigidbody2D charaRb = chara.RigidBody;
                m_startAngle[i] = charaRb.rotation;
            }

            m_time = 0;

            // It's better to disable the interpolation is the delta time is lower than the fixed time update.
            // In low-end devices (e.g. mobile) there will be no FixedUpdate execution for each frame
            // In this case the interpolation must be skipped in order to avoid an update based on zero delta time
            m_noInterpolation = runtimeParameters.timeToInterpolate < Time.fixedDeltaTime;

            enabled = true;
        }

        /// <summary>
        /// Must run before StartInterpolation, which writes one start angle per character into this
        /// array.
        /// </summary>
        public void SetupInterpolator(int characterCount)
        {
            m_startAngle = new float[characterCount];
        }

        /// <summary>
        /// clumpFactor, clumpTimePercentage and dragMultiplier are read every step, but the easing
        /// type takes effect only if it is set before Start.
        /// </summary>
        public void ApplyParameters(FormationInterpolatorParameters parameters)
        {
            m_clumpFactor = parameters.clumpFactor;
            m_clumpTimePercentage = parameters.clumpTimePercentage;
            m_easingType = parameters.easingType;
            m_dragMultiplier = parameters.dragMultiplier;
        }
    }
}
