/*
 * Builds a vertical hanging chain of 2D physics characters and swings it from an external handler
 * body. SetupPositions stacks the slots upward with slot 0 on top. CreateConstraints hinges each
 * slot to the one above and adds a disabled hinge on slot 0, the hang chara, which
 * ActivateHangJoint later connects to the handler set by SetHangSwingHandler. While hanging, the
 * per-slot GetPositionCharaData overload projects each character along the line from the handler
 * to the last slot, reusing one cached PositionCharacterData per slot. m_hangCharaIsNearest is
 * computed when a handler is set; it chooses the rotation direction there and whether
 * TranslatePhysicsSlotToSameFormation reverses the slot order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Storybook
{
    [System.Serializable]
    public class HangConfiguration : FormationConfigurationWrapper, IFormationConfiguration
    {
        [Header("Hang Formation")]
        public float charaHeightGap = 0.7f;

        [Header("Chara Constraints")]
        public float frequency = 15f;
        public float dampingRatio = 0.8f;
        public float angleBetweenChara = 15f;

        [Header("Hang Joint parameters")]
        public float hangJointOffset = 0.9f;
        public float minAngle = -75f;
        public float maxAngle = 75f;

        [Header("Brigade")]
        public Vector2 sizeModifier = new Vector2();
        public Vector2 offsetModifier = new Vector2();

        /// <summary>
        /// One reusable entry per slot, rebuilt by CreateConstraints; the overload of
        /// GetPositionCharaData mutates and returns these same objects instead of allocating new
        /// ones.
        /// </summary>
        private List<PositionCharacterData> m_charaHandlerPositionList = new List<PositionCharacterData>();
        private Rigidbody2D m_handlerRigidBody;
        private Rigidbody2D m_hangCharaRigidBody;
        private Rigidbody2D m_lastCharaRigidBody;
        private HingeJoint2D m_hangJoint;
        private int m_slotCount;
        /// <summary>
        /// True when slot 0 was strictly closer to the handler than the last slot at the moment the
        /// handler was set; a null handler leaves it unchanged.
        /// </summary>
        private bool m_hangCharaIsNearest;

        /// <summary>
        /// Each slot body's velocity is zeroed before rotation is enabled and the base completion
        /// runs, so the chain starts from rest.
        /// </summary>
        public void ConfigurationComplete(List<Character> characterList)
        {            
            for(int index = 0; index < m_slotCount; index++)
            {
                Rigidbody2D rb = m_physicsSlotList[index].GetComponent<Rigidbody2D>();
                rb.velocity = Vector2.zero;
            }       
            EnableSlotRotation();
            base.ConfigurationComplete(characterList);
        }

        /// <summary>
        /// Target pose for charaIndex while hanging, relative to coordinateOrigin; it needs a
        /// non-null handler and a completed CreateConstraints. The character is placed along the
        /// handler-to-last-slot direction at its current distance from slot 0 plus charaHeightGap,
        /// so slot 0 itself sits one gap from the handler.
        /// </summary>
        public PositionCharacterData GetPositionCharaData(int charaIndex, Vector2 coordinateOrigin)
        {
            Vector2 position = m_physicsSlotList[charaIndex].GetComponent<Rigidbody2D>().position;
            Vector2 lastChara = m_physicsSlotList[m_slotCount - 1].GetComponent<Rigidbody2D>().position;
            Vector2 objectPosition = m_hangCharaRigidBody.position;

            // Get normalized direction from the hang point to the last chara
            Vector2 dirNormalized = (lastChara - m_handlerRigidBody.position).normalized;
            float idleCharaToObjectDistance = (position - objectPosition).magnitude;
            Vector2 localPos = m_handlerRigidBody.position + dirNormalized * (idleCharaToObjectDistance + charaHeightGap);

            // Get rotation angle from direction
            float angle = Mathf.Atan2(dirNormalized.x, Mathf.Abs(dirNormalized.y));
            // Taking |y| keeps the angle within -90..90 degrees whether the chain points up or
            // down: straight down gives 0, and direction (0.6, -0.8) gives atan2(0.6, 0.8) ≈ 36.87
            // degrees.
            angle = Mathf.Rad2Deg * angle;

            PositionCharacterData playerDataPosition = m_charaHandlerPositionList[charaIndex];
            playerDataPosition.position = localPos - coordinateOrigin;
            playerDataPosition.rotation = Quaternion.Euler(0.0f, 0.0f, angle);

            if (m_hangCharaIsNearest)
            {
                // Must set the object to the nearest rotation to obtain a "lift" effect
                playerDataPosition.rotationBehaviour = RotationSide.SHORTEST;
            }
            else
            {
                // Otherwise the turn follows the hang chara's spin: positive angular velocity
                // (counter-clockwise in Unity 2D) picks LEFT, and zero or negative picks RIGHT.
                playerDataPosition.rotationBehaviour = m_hangCharaRigidBody.angularVelocity > 0 ? RotationSide.LEFT : RotationSide.RIGHT;
            }
            return playerDataPosition;
        }

        /// <summary>
        /// Snaps slot 0 to the handler's transform position with zero rotation before connecting
        /// and enabling the hinge, so the joint starts at its rest pose; m_handlerRigidBody must
        /// already be set.
        /// </summary>
        public void ActivateHangJoint()
        {
            m_hangCharaRigidBody.MovePosition(m_handlerRigidBody.transform.position);
            m_hangCharaRigidBody.rotation = 0f;
            m_hangJoint.connectedBody = m_handlerRigidBody;
            m_hangJoint.enabled = true;
        }

        public bool IsJointEnabled()
        {
            return m_hangJoint.enabled;
        }

        public void SetHangSwingHandler(Rigidbody2D handler)
        {
            m_handlerRigidBody = handler;
            if(m_handlerRigidBody != null)
            {
                // Compare the distances between the hang handler and the opposite corners of the formation
                float hangCharaToObject = (m_hangCharaRigidBody.position - m_handlerRigidBody.position).sqrMagnitude;
                float lastCharaToObject = (m_lastCharaRigidBody.position - m_handlerRigidBody.position).sqrMagnitude;
                m_hangCharaIsNearest = hangCharaToObject < lastCharaToObject;
            }
        }

        public void DisableHangJoint()
        {
            // The joint is disabled before the handler is cleared; the nearest flag keeps its last
            // value.
            m_hangJoint.enabled = false;
            SetHangSwingHandler(null);
        }

        public Rigidbody2D GetHangCharaRigidBody()
        {
            return m_hangCharaRigidBody;
        }

        public Rigidbody2D GetLastCharaRigidBody()
        {
            return m_lastCharaRigidBody;
        }

        public void RemoveConfiguration(List<Character> characterList)
        {
            // The hang joint is turned off before the base removal runs.
            DisableHangJoint();
            base.RemoveConfiguration(characterList);
        }

        public bool IsHangCharaNearest()
        {
            return m_hangCharaIsNearest;
        }

        public bool RotateCharaPositionOnActivation()
        {
            // Chara Hang should not rotate
            return false;
        }

        protected override IFormationConfiguration GetFormationConfiguration()
        {
            return this;
        }

        protected override bool CheckSupport(int slotCount)
        {
            // Any slot count is accepted, but CreateConstraints reads slot 0 and the last slot, so
            // at least one slot is needed.
            return true;
        }

        protected override void SetupPositions(int slotCount)
        {
            m_slotCount = slotCount;
            for (int i = 0; i < m_slotCount; ++i)
            {
                PositionCharacterData playerDataPosition = GetPositionCharaData(i);
                // Slot i sits (m_slotCount - 1 - i) gaps above the origin: with 4 slots and a gap
                // of 0.7, slot 0 is at y 2.1 and slot 3 at y 0.
                playerDataPosition.position = new Vector3(0.0f, charaHeightGap * (m_slotCount - 1 - i), 0.0f);
            }

            SetFormationPosition(Vector3.zero, false);
            SetFormationPositionOffset(Vector3.zero);
        }

        protected override void ConfigureFormationTrigger()
        {
            // The box is only sizeModifier.x wide and one gap per slot tall. Offsetting its centre
            // by half its height puts its bottom edge at offsetModifier.y relative to the origin;
            // for example, 8 slots with a gap of 0.7 and sizeModifier.y 0 give a height of 5.6
            // centred at y 2.8.
            m_formationTriggerSize.Set(sizeModifier.x, charaHeightGap * m_slotCount + sizeModifier.y, 0f);
            m_formationTriggerOffset.Set(offsetModifier.x, m_formationTriggerSize.y * 0.5f + offsetModifier.y, 0f);
        }

        protected override void CreateFormationPhysics()
        {
            m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
        }

        protected override void CreateConstraints()
        {
            m_charaHandlerPositionList.Clear();

            // Walks from the bottom slot upward, hinging each slot to the one above with the
            // anchor one setup distance (charaHeightGap) above it and the swing limited to
            // ±angleBetweenChara. The loop adds m_slotCount - 1 cache entries, and the line after
            // it adds the last one.
            for (int i = m_slotCount - 1; i > 0; --i)
            {
                GameObject idle = m_physicsSlotList[i];
                GameObject target = m_physicsSlotList[i - 1];
                Rigidbody2D targetRb = target.transform.GetComponent<Rigidbody2D>();

                float charaDistance = (GetPositionCharaData(i - 1).position - GetPositionCharaData(i).position).magnitude;

                Joint2D hingeJoint = PhysicsUtility.CreateHingeJoint(idle, targetRb, -angleBetweenChara, angleBetweenChara, new Vector2(0f, charaDistance));
                AddCharaCharaJoint(i, i - 1, hingeJoint, charaDistance);

                m_charaHandlerPositionList.Add(new PositionCharacterData());
            }
            m_charaHandlerPositionList.Add(new PositionCharacterData());

            GameObject hangChara = m_physicsSlotList[0];
            m_hangCharaRigidBody = hangChara.transform.GetComponent<Rigidbody2D>();
            Vector2 hangJointOffsetVector = Vector2.zero;
            hangJointOffsetVector.Set(0f, hangJointOffset);
            // The hang hinge sits hangJointOffset above slot 0 with no connected body, and it
            // stays disabled until ActivateHangJoint.
            m_hangJoint = PhysicsUtility.CreateHingeJoint(hangChara, null, minAngle, maxAngle, hangJointOffsetVector);
            m_hangJoint.enabled = false;

            m_lastCharaRigidBody = m_physicsSlotList[m_slotCount - 1].transform.GetComponent<Rigidbody2D>();
        }

        protected override void TranslatePhysicsSlotToOtherFormation(IFormation previousFormation)
        {
            // As this formation is hang chara there is an inversion of characters
            for (int i = 0; i < m_physicsSlotList.Length; ++i)
            {
                // Previous slot i lands in physics slot Length - 1 - i, so with 8 slots the old
                // slot 0 becomes slot 7, the last slot.
                int inverseIndex = m_physicsSlotList.Length - i - 1;
                Transform characterTransform = previousFormation.GetCharacterInSlot(i).transform;
                GameObject physicsSlot = m_physicsSlotList[inverseIndex];
                physicsSlot.transform.position = characterTransform.position;
                physicsSlot.transform.rotation = characterTransform.rotation;

                // Clear z position which will used in the representation of the character in the formation (w.r.t depth position)
                Vector3 slotPosition = physicsSlot.transform.localPosition;
                slotPosition.z = 0;
                physicsSlot.transform.localPosition = slotPosition;
            }

            // Extra bodies are moved relative to the previous formation's position only after all
            // slots are placed.
            TranslateAdditionalBodiesToStartPosition(previousFormation.GetFormationPosition());
        }

        protected override void TranslatePhysicsSlotToSameFormation()
        {
            // Don't rotate if the hang is from 0 to 7
            if(m_hangCharaIsNearest == false)
            {
                // Swaps the world pose of mirrored pairs and clears each local z, reversing the
                // chain order in place; with 8 slots the pairs are (0,7), (1,6), (2,5) and (3,4).
                int max = m_physicsSlotList.Length - 1;
                int half = m_physicsSlotList.Length / 2;
                for (int i = 0; i < half; ++i)
                {
                    int inverseIndex = max - i;
                    GameObject characterGo = m_physicsSlotList[i];
                    GameObject characterGoInverse = m_physicsSlotList[inverseIndex];

                    // Change position
                    Vector3 characterGoPos = characterGo.transform.position;
                    Quaternion characterGoRot = characterGo.transform.rotation;
                    characterGo.transform.position = characterGoInverse.transform.position;
                    characterGo.transform.rotation = characterGoInverse.transform.rotation;
                    Vector3 slotPosition = characterGo.transform.localPosition;
                    slotPosition.z = 0;
                    characterGo.transform.localPosition = slotPosition;

                    characterGoInverse.transform.position = characterGoPos;
                    characterGoInverse.transform.rotation = characterGoRot;
                    slotPosition = characterGoInverse.transform.localPosition;
                    slotPosition.z = 0;
                    characterGoInverse.transform.localPosition = slotPosition;
                }

                if (m_physicsSlotList.Length % 2 != 0)
                {
                    GameObject characterGo = m_physicsSlotList[half];
                    characterGo.transform.rotation = characterGo.transform.rotation;
                }
            }
        }

        protected override void CustomizeInterpolatorRuntimeParameters()
        {
            // Gravity correction breaks the formation constraint
            m_interpolatorRuntimeParameters.applyGravityCorrection = false;

            // During hang we update manually the formation position
            m_interpolatorRuntimeParameters.updateFormationPosition = false;
        }
    }
}
