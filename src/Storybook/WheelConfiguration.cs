/*
 * Builds a wheel formation. Slots sit on a ring and are joined by springs to their neighbours and
 * across the ring. Each slot is also sprung to a separately instantiated wheel body whose circle
 * collider rolls the group. The collider stays off while the formation is selectable, turns on
 * when the configuration completes, and turns off when it is removed. EnterSpin loosens the slots
 * and grows the collider radius over a timed lerp driven by the physics tick. ExitSpin puts the
 * slots back near the ring and restores drag, solid colliders, the single roll joint and the rest
 * radius. While the collider is on, the formation position and trigger box follow the wheel body.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class WheelConfiguration : FormationConfigurationWrapper, IFormationConfiguration
    {
        [Header("Wheel Formation")]
        [Tooltip("Refercence character height used to create the wheel")]
        public float charaHeightRef;

        [Header("Chara Constraints")]
        public float dampingRatio;
        public float frequency;

        [Header("Formation Constraints")]
        public float formationDampingRatio;
        public float formationFrequency;
        [Header("Wheel body")]
        [Tooltip("Multiply the radius computed using the charaHeightRef to compute the wheel collider radius: this factor will modify only the wheel collider radius, not the distance between the charas")]
        public float wheelColliderRadiusMultiplier = 1.0f;
        [Tooltip("Multiply the radius computed using the charaHeightRef to compute the wheel collider radius using during the spin skill: this factor will modify only the wheel collider radius, not the distance between the charas")]
        public float spinningRadiusMultiplier = 1.0f;

        public GameObject wheelBodyPrefab;

        /// <summary>
        /// Guards ExitSpin so the restore runs only after EnterSpin; RemoveConfiguration calls
        /// ExitSpin whether or not a spin is active.
        /// </summary>
        private bool m_spinningMode;
        // duration of the switch between both kinematic and spin mode
        private float m_enterSpinTimer = -1f;
        /// <summary>
        /// EnterSpin starts the countdown at this duration, so the lerp factor runs from 0 to 1. A
        /// negative timer means no radius transition is running.
        /// </summary>
        private float m_enterSpinDuration;
        // slot spinning parameters
        private float m_slotLinearDrag;
        /// <summary>
        /// Drag values are read from slot 0 only when entering the spin, then written back onto
        /// every slot on exit.
        /// </summary>
        private float m_slotAngularDrag;
        // first slot (S0 - without loss of generalisation) wheel joint
        private Vector2 m_firstCharaJointConnectedAnchor = new Vector2();
        /// <summary>
        /// The one slot-0 to wheel-body joint that is disabled during the spin. Its connected
        /// anchor is recomputed on exit and reset to m_firstCharaJointConnectedAnchor when
        /// constraints are enabled.
        /// </summary>
        private SpringJoint2D m_firstCharaWheelBodyJoint;

        private int m_slotCount;
        /// <summary>
        /// Rest and spin collider radii are both the ring radius m_charaRadius scaled by their
        /// multipliers.
        /// </summary>
        private float m_radius;
        private float m_spinRadius;
        private float m_charaRadius;
        private Rigidbody2D m_wheelRigidBody;
        private CircleCollider2D m_wheelCollider;

        /// <summary>
        /// Reads the live collider radius, so during a spin transition it returns the lerped value
        /// instead of m_radius.
        /// </summary>
        public float GetRadius()
        {
            return m_wheelCollider.radius;
        }

        public float GetCharaRadius()
        {
            return m_charaRadius;
        }

        public Rigidbody2D GetWheelBody()
        {
            return m_wheelRigidBody;
        }

        public void FixedUpdateConfiguration(List<Character> characterList)
        {
            // The lerp factor rises from 0 on the first tick toward 1 as the timer runs down.
            // Duration 0.5 with 0.25 left gives 0.5, halfway between the rest and spin radius.
            if (m_enterSpinTimer >= 0f)
            {
                float lerpFactor = (m_enterSpinDuration - m_enterSpinTimer) / m_enterSpinDuration;
                float spinRadiusLerped = Mathf.Lerp(m_radius, m_spinRadius, lerpFactor);

                m_wheelCollider.radius = spinRadiusLerped;

                // The countdown comes after the radius write, so the first tick applies the rest
                // radius. Once the timer goes negative, the exact spin radius is written so the
                // final value is not a partial step.
                m_enterSpinTimer -= Time.fixedDeltaTime;

                if (m_enterSpinTimer < 0f)
                {
                    m_wheelCollider.radius = m_spinRadius;
                }
            }

            // While the collider is off, the base positions the formation. Once it is on, the
            // formation tracks the wheel body instead.
            if (!m_wheelCollider.enabled)
            {
                base.FixedUpdateConfiguration(characterList);
            } 
            else
            { 
                BoxCollider2D formationTriggerBox = FormationTrigger as BoxCollider2D;
                Vector3 formationPosition = m_wheelRigidBody.position;
                // The formation position is the bottom of the wheel: body centre minus the current
                // radius. This matches the setup offset that raised the formation by the radius.
                formationPosition.Set(formationPosition.x, formationPosition.y - m_wheelCollider.radius, formationPosition.z);
                SetFormationPosition(formationPosition, true);
                Vector2 triggerSize = formationTriggerBox.size;
                // The trigger becomes a square enclosing the current collider circle, centred on
                // the formation and reset to no rotation every step while the body turns.
                float triggerDimension = m_wheelCollider.radius * 2f;
                triggerSize.Set(triggerDimension, triggerDimension);
                formationTriggerBox.size = triggerSize;
                formationTriggerBox.offset = Vector2.zero;
                FormationTrigger.transform.rotation = Quaternion.identity;
            }

        }

        public void ConfigurationComplete(List<Character> characterList)
        {
            // Slot rotation is enabled before the base completes, and the collider is switched on
            // only after it, so the base runs with the collider still off.
            EnableSlotRotation();
            base.ConfigurationComplete(characterList);
            m_wheelCollider.enabled = true;
        }

        public void RemoveConfiguration(List<Character> characterList)
        {
            // Spin is left first, so the slots are repositioned and have their drag and solid
            // colliders back before the base removal runs and slot rotation is disabled.
            ExitSpin();
            m_wheelCollider.enabled = false;
            base.RemoveConfiguration(characterList);
            DisableSlotRotation();
        }

        /// <summary>
        /// Sets the wheel body transform directly. MoveAdditionalBodiesToStartPosition uses
        /// MovePosition instead, with the collider off.
        /// </summary>
        public override void TranslateAdditionalBodiesToStartPosition(Vector3 formationPosition)
        {
            m_wheelRigidBody.transform.localPosition = formationPosition;
            m_wheelRigidBody.transform.localRotation = Quaternion.identity;
        }

        public override void MoveAdditionalBodiesToStartPosition(Vector3 formationPosition)
        {
            // Switching the collider off also hands formation positioning back to the base in the
            // physics tick until ConfigurationComplete turns it on again.
            m_wheelCollider.enabled = false;
            m_wheelRigidBody.MovePosition(formationPosition);
            m_wheelRigidBody.transform.localRotation = Quaternion.identity;
        }

        public bool RotateCharaPositionOnActivation()
        {
            return false;
        }

        /// <summary>
        /// Only slot 0's drag values are stored. Every slot then gets zero drag and a trigger
        /// collider, and the roll joint is disabled. The ring springs and the per-slot wheel
        /// springs stay in place.
        /// </summary>
        public void EnterSpin(float enterDuration)
        {
            // set the spinning parameters
            m_spinningMode = true;
            // Setting both timer and duration starts the radius lerp on the next physics step.
            m_enterSpinTimer = enterDuration;
            m_enterSpinDuration = enterDuration;
            m_firstCharaWheelBodyJoint.enabled = false;
            Rigidbody2D slotRB = m_physicsSlotList[0].GetComponent<Rigidbody2D>();
            m_slotAngularDrag = slotRB.angularDrag;
            m_slotLinearDrag = slotRB.drag;
            // change the character constraints
            for (int i = 0; i < m_slotCount; ++i)
            {
                GameObject rotatingChara = m_physicsSlotList[i];
                slotRB = rotatingChara.GetComponent<Rigidbody2D>();
                // set the drags to 0 to let the slot turning around the wheel easily
                slotRB.angularDrag = 0.0f;
                slotRB.drag = 0.0f;

                Collider2D charaCollider = rotatingChara.GetComponent<Collider2D>();
                charaCollider.isTrigger = true;
            }
        }

        public void ExitSpin()
        {
            if (m_spinningMode)
            {
                // compute the constraint anchor connection linked to the wheel body
                Transform firstChara = m_firstCharaWheelBodyJoint.connectedBody.transform;
                Transform wheelTransform = m_firstCharaWheelBodyJoint.transform;
                m_firstCharaWheelBodyJoint.connectedAnchor = firstChara.InverseTransformPoint(wheelTransform.position);
                // re-enable the wheel body joint
                m_firstCharaWheelBodyJoint.enabled = true;
                // change the character constraints
                for (int i = 0; i < m_slotCount; ++i)
                {
                    GameObject rotatingChara = m_physicsSlotList[i];
                    Rigidbody2D slotRB = rotatingChara.GetComponent<Rigidbody2D>();
                    // Each slot is snapped to 0.75 of the ring radius from the wheel centre, along
                    // its current direction, before its drag and solid collider come back.
                    EnforceWheelCharaConstraint(slotRB);
                    slotRB.angularDrag = m_slotAngularDrag;
                    slotRB.drag = m_slotLinearDrag;

                    Collider2D charaCollider = rotatingChara.GetComponent<Collider2D>();
                    charaCollider.isTrigger = false;
                }

                // Cancels any unfinished radius lerp and returns the collider to its rest radius
                // immediately.
                m_enterSpinTimer = -1f;
                m_wheelCollider.radius = m_radius;
                m_spinningMode = false;
            }
        }

        protected override IFormationConfiguration GetFormationConfiguration()
        {
            return this;
        }

        protected override bool CheckSupport(int slotCount)
        {
            return true;
        }

        protected override void SetupPositions(int slotCount)
        {
            m_slotCount = slotCount;
            // Slots are spread evenly around a circle. The slice is in radians for positions; the
            // same slice in degrees drives the rotations.
            float angle = 2f * Mathf.PI / m_slotCount;
            float halfAngle = 0.5f * angle;

            // angle of each chara for being on the circle
            float charaGDAngle = 360f / m_slotCount; 
            float gdCharaAngleOffset = 90f - 0.5f * charaGDAngle;

            // The ring radius makes the chord between neighbours equal charaHeightRef, since chord
            // = 2 r sin(half slice). With 6 slots and height 1, the half slice is 30 degrees, sin
            // is 0.5, so r = 1.
            m_charaRadius = (charaHeightRef * 0.5f) / Mathf.Sin(halfAngle);
            for (int i = 0; i < m_slotCount; ++i)
            {
                PositionCharacterData characterData = GetPositionCharaData(i);
                float J_SAngle = i * angle;
                // [0;360] degrees conversion is useful to let the distribution of the characters in the middle of each angle slice
                characterData.position = new Vector3(m_charaRadius * Mathf.Sin(J_SAngle), -m_charaRadius* Mathf.Cos(J_SAngle), 0f);
                float charaAngle = charaGDAngle * i; 
                // Rotation is the slice times the index minus (90 minus half a slice). With 4
                // slots, slot 0 gets -45 degrees and each next slot 90 more.
                Quaternion charaRotation = Quaternion.Euler(0f, 0f, charaAngle - gdCharaAngleOffset);
                characterData.rotation = charaRotation;
            }


            m_radius = m_charaRadius * wheelColliderRadiusMultiplier;
            m_spinRadius = m_charaRadius * spinningRadiusMultiplier;

            SetFormationPosition(Vector3.zero, false);
            // Raising the formation offset by the rest radius places the formation position at the
            // bottom of the collider circle.
            SetFormationPositionOffset(new Vector3(0f, m_radius, 0f));
        }

        protected override void ConfigureFormationTrigger()
        {
            // A square trigger encloses the rest collider circle, centred on the formation; r = 1
            // gives a 2 by 2 box.
            float dimension = 2f * m_radius;
            m_formationTriggerSize.Set(dimension, dimension, 0f);
            m_formationTriggerOffset.Set(0f, 0f, 0f);
        }

        protected override void CreateFormationPhysics()
        {
            // The wheel body is created as a child of the physics slot parent. Its collider starts
            // at the rest radius, switched off.
            GameObject wheelBodyInstance = UnityEngine.Object.Instantiate(wheelBodyPrefab, m_physicsSlotParent.transform);
            wheelBodyInstance.name = "WheelBody";
            m_wheelRigidBody = wheelBodyInstance.GetComponent<Rigidbody2D>();
            m_wheelCollider = wheelBodyInstance.GetComponent<CircleCollider2D>();
            m_wheelCollider.radius = m_radius;
            // don't activate the wheel collider, let the select zone show till the configuration is setup
            m_wheelCollider.enabled = false;
            
            // the wheel is completly selectable
            m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
        }

        protected override void CreateConstraints()
        {
            /* -------------------------- create chara constraints -------------------------- */
            // horizontal constraints
            for (int i = 0; i < m_slotCount; ++i)
            {
                int leftCharaIndex = i;
                // The modulo closes the ring, so the last slot joins slot 0.
                int rightCharaIndex = (i + 1) % m_slotCount;
                GameObject leftChara = m_physicsSlotList[leftCharaIndex];
                GameObject rightChara = m_physicsSlotList[rightCharaIndex];
                // Dividing the neighbour distance by the slot's x scale turns it into the slot's
                // local units. The anchor sits that far along the slot's local y, and rest length
                // 0 pulls that point onto the neighbour's origin.
                float charaRadius = leftChara.transform.localScale.x;
                Vector3 dist = leftChara.transform.localPosition - rightChara.transform.localPosition;
                Joint2D newJoint = PhysicsUtility.CreateSpringJoint(leftChara, rightChara.transform.GetComponent<Rigidbody2D>(), frequency,
                        dampingRatio, 0f, new Vector2(0f, dist.magnitude / charaRadius), Vector2.zero);
                AddCharaCharaJoint(leftCharaIndex, rightCharaIndex, newJoint, 0f);
            }

            //diagonale constraints between chara on the left or right of the wheel
            for (int i = 0; i < m_slotCount / 2; ++i)
            {
                // The opposite slot is half the slot count ahead, so it lands across the ring.
                int offset = m_slotCount / 2;
                int rightIndex = (i + offset) % m_slotCount;
                GameObject firstChara = m_physicsSlotList[i];
                GameObject secondChara = m_physicsSlotList[rightIndex];
                float distanceBetweenSlots = (firstChara.transform.localPosition - secondChara.transform.localPosition).magnitude;
                Joint2D newJoint = PhysicsUtility.CreateSpringJoint(firstChara, secondChara.transform.GetComponent<Rigidbody2D>(), frequency,
                        dampingRatio, distanceBetweenSlots, Vector2.zero, Vector2.zero);
                AddCharaCharaJoint(i, rightIndex, newJoint, 0f);
            }

            /* -------------------------- create chara wheel constraints -------------------------- */
            // possible scale variation
            for (int i = 0; i < m_slotCount; ++i)
            {
                // Every slot gets its own spring to the wheel body, using the neighbour chord to
                // place the anchor and set the rest length.
                int rightIndex = (i + 1) % m_slotCount;
                GameObject leftChara = m_physicsSlotList[i];
                GameObject rightChara = m_physicsSlotList[rightIndex];
                float charaRadius = leftChara.transform.localScale.x;

                // Half the chord to the next slot, converted to the slot's local units, becomes
                // the anchor offset along its local y.
                float halfGeometricDistance = 0.5f * (leftChara.transform.localPosition - rightChara.transform.localPosition).magnitude;
                // The rest length is the distance from the wheel centre to the chord midpoint,
                // sqrt(r² - (c/2)²). With r = 1 and six slots the half chord is 0.5, giving about
                // 0.866.
                float invDist = halfGeometricDistance / charaRadius;
                // the spring length is fixed by the wheel chara distance
                float heightFactor = Mathf.Sqrt(m_charaRadius * m_charaRadius - halfGeometricDistance * halfGeometricDistance);

                // create a slot-wheelBody joint
                Joint2D charaWheelJoint = PhysicsUtility.CreateSpringJoint(leftChara, m_wheelRigidBody, formationFrequency,
                                                            formationDampingRatio, heightFactor, new Vector2(0f, invDist), Vector2.zero);
                AddAdditionalCharaJoint(i, charaWheelJoint);
            }

            // create another unique slot - wheel body joint which will be the one used to handle the roll
            // arbitrary first slot as the first one to constraint
            GameObject firstSlot = m_physicsSlotList[0];
            // here the anchor has the first chara and wheel body position, and they will be a link of the character radius
            m_firstCharaJointConnectedAnchor.Set(0f, -m_charaRadius);
            // Rest length 0, with the connected anchor r below the wheel body's origin, pulls slot
            // 0 to the bottom of the ring, its layout position (0, -r). EnterSpin disables this
            // joint.
            m_firstCharaWheelBodyJoint = PhysicsUtility.CreateSpringJoint(firstSlot, m_wheelRigidBody, formationFrequency,
                                                        formationDampingRatio, 0f, Vector2.zero, m_firstCharaJointConnectedAnchor) as SpringJoint2D;
            AddAdditionalCharaJoint(0, m_firstCharaWheelBodyJoint);
        }

        protected override void EnableAllConstraints()
        {
            // Restores the layout anchor that ExitSpin overwrote before the base enables the
            // joints.
            m_firstCharaWheelBodyJoint.connectedAnchor = m_firstCharaJointConnectedAnchor;
            base.EnableAllConstraints();
        }

        private void EnforceWheelCharaConstraint(Rigidbody2D slotRB)
        {
            // Keeps the direction from the wheel centre and forces the distance to 0.75 of the
            // ring radius. A slot at (2, 0) from a centre with r = 1 moves to (0.75, 0). A slot
            // exactly at the centre has a zero direction and stays there.
            Vector2 distFromWheelCenter = slotRB.position - m_wheelRigidBody.position;
            distFromWheelCenter = distFromWheelCenter.normalized * m_charaRadius * 0.75f;
            slotRB.position = m_wheelRigidBody.position + distFromWheelCenter;
        }

    }
}
