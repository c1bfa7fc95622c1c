/*
 * Builds a formation in which one character stands raised above a row of the others to push or
 * pull an object. SetupPositions puts slot m_slotCount / 2 at height above the origin and spreads
 * the remaining slots evenly along the row. CreateConstraints springs the row together, springs
 * the raised slot to its neighbours below, and adds disabled zero-distance grip joints on the two
 * end slots. ActivateGripJoint connects one grip to the handler set through SetGripHandler and
 * switches that object to its moving setup, and DisableGripJoint reverses both.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

namespace Storybook
{
    [System.Serializable]
    public class PullPushConfiguration : FormationConfigurationWrapper, IFormationConfiguration
    {
        [Header("Pull Push Formation")]
        public float charaGap;
        public float height;

        [Header("Chara Constraints")]
        public float dampingRatio;
        public float frequency;
        [Tooltip("Ancor position for the grip joint on the chara")]
        public Vector2 gripAncorOffset;

        private DistanceJoint2D m_gripJointLeft;
        private DistanceJoint2D m_gripJointRight;
        private Rigidbody2D m_handlerRigidBody;
        private int m_slotCount;
        /// <summary>
        /// Index of the raised slot, n / 2 with integer division: 2 for both 4 and 5 slots.
        /// </summary>
        private int m_pullPushSlotIndex;

        [Header("Brigade parameters")]
        public Vector2 sizeModifier = new Vector2();
        public Vector2 offsetModifier = new Vector2();

        public bool RotateCharaPositionOnActivation()
        {
            // Chara Pull Push should rotate
            return true;
        }

        public int GetPullPushSlotIndex()
        {
            return m_pullPushSlotIndex;
        }

        public void SetGripHandler(Rigidbody2D handler)
        {
            m_handlerRigidBody = handler;
        }

        public Rigidbody2D GetGripHandler()
        {
            return m_handlerRigidBody;
        }

        public void ActivateGripJoint(CharacterSide pullPushSide)
        {
            // Any side other than RIGHT selects the left grip on slot 0; the handler must be set
            // and carry a PullPushObjReference before this call.
            DistanceJoint2D distance = pullPushSide == CharacterSide.RIGHT ? m_gripJointRight : m_gripJointLeft;
            PullPushObj pullPushObj = m_handlerRigidBody.GetComponent<PullPushObjReference>().pullPushObj;
            pullPushObj.SetMovingConfiguration();
            distance.connectedBody = m_handlerRigidBody;
            distance.enabled = true;
        }

        public void DisableGripJoint()
        {
            // Reaches the pull/push object through the current handler before clearing it, so a
            // handler must still be set when this runs.
            PullPushObj pullPushObj = m_handlerRigidBody.GetComponent<PullPushObjReference>().pullPushObj;
            pullPushObj.SetStationaryConfiguration();
            m_gripJointLeft.enabled = false;
            m_gripJointRight.enabled = false;
            SetGripHandler(null);
        }

        public void RemoveConfiguration(List<Character> characterList)
        {
            DisableGripJoint();
            base.RemoveConfiguration(characterList);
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
            m_pullPushSlotIndex = m_slotCount / 2;
            // The row holds n - 1 slots over n - 2 gaps centred on the origin: with 5 slots, slots
            // 0, 1, 3 and 4 land at -1.5, -0.5, 0.5 and 1.5 gaps.
            float lineSize = (m_slotCount - 2) * charaGap;
            float minPos = (-lineSize * 0.5f);
            float distanceBetweenChara = charaGap;

            // Compute position
            PositionCharacterData playerDataPosition = GetPositionCharaData(m_pullPushSlotIndex);
            playerDataPosition.position = new Vector3(0.0f, height, 0.0f);

            // indexPlayerData counts only row slots, so skipping the raised slot leaves no hole in
            // the row.
            int indexPlayerData = 0;
            for (int i = 0; i < m_slotCount; ++i)
            {
                if (i != m_pullPushSlotIndex)
                {
                    playerDataPosition = GetPositionCharaData(i);
                    playerDataPosition.position = new Vector3(minPos + distanceBetweenChara * indexPlayerData, 0.0f, 0.0f);
                    ++indexPlayerData;
                }
            }

            SetFormationPosition(Vector3.zero, false);
            SetFormationPositionOffset(Vector3.zero);
        }

        protected override void ConfigureFormationTrigger()
        {
            // Width covers n - 1 gaps and height covers twice the raised height, each plus
            // sizeModifier; the half-height offset puts the bottom edge at offsetModifier.y.
            m_formationTriggerSize.Set((charaGap * (m_slotCount - 1)) + sizeModifier.x, height * 2f + sizeModifier.y, 0f);
            m_formationTriggerOffset.Set(offsetModifier.x, m_formationTriggerSize.y * 0.5f + offsetModifier.y, 0f);
        }

        protected override void CreateFormationPhysics()
        {
            m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
        }

        protected override void CreateConstraints()
        {
            // Chains the row slots in index order, jumping over the raised slot: for 5 slots the
            // springs join (0,1), (1,3) and (3,4), each with its rest length taken from the setup
            // layout.
            for (int i = 0; i < m_slotCount - 1; ++i)
            {
                if (i != m_pullPushSlotIndex)
                {
                    GameObject idle = m_physicsSlotList[i];
                    int iNext = i + 1;

                    if (iNext == m_pullPushSlotIndex)
                    {
                        ++iNext;
                    }

                    GameObject target = m_physicsSlotList[iNext];

                    float distanceBetweenChara = (GetPositionCharaData(iNext).position - GetPositionCharaData(i).position).magnitude;

                    Joint2D springJoint = PhysicsUtility.CreateSpringJoint(idle, target.transform.GetComponent<Rigidbody2D>(), frequency, dampingRatio, distanceBetweenChara);
                    AddCharaCharaJoint(i, iNext, springJoint, distanceBetweenChara);
                }
            }

            // Configure the pull push side sprinkled with  one unit in between
            int startPullPushIndex = m_pullPushSlotIndex - 1;
            int endPullPushIndex = m_pullPushSlotIndex + 1;

            // In the case of an even number there's only one unit in between the pull push side
            if (m_slotCount % 2 == 0)
            {
                startPullPushIndex -= 1;
            }

            GameObject pullPush = m_physicsSlotList[m_pullPushSlotIndex];
            // Odd counts join the raised slot to the two row slots flanking it (1 and 3 for 5
            // slots, at ±0.5 gap). Even counts add one more, so with 4 slots it joins 0, 1 and 3,
            // where slot 1 sits directly below it at x 0. Rest lengths are the diagonal distances
            // from the layout.
            for (int i = startPullPushIndex; i <= endPullPushIndex; ++i)
            {
                if(i != m_pullPushSlotIndex)
                {
                    GameObject target = m_physicsSlotList[i];

                    float distanceBetweenChara = (GetPositionCharaData(m_pullPushSlotIndex).position - GetPositionCharaData(i).position).magnitude;

                    Joint2D springJoint = PhysicsUtility.CreateSpringJoint(pullPush, target.transform.GetComponent<Rigidbody2D>(), frequency, dampingRatio, distanceBetweenChara);
                    AddCharaCharaJoint(m_pullPushSlotIndex, i, springJoint, distanceBetweenChara);
                }
            }

            GameObject pullPushLastChara = m_physicsSlotList[0];
            Vector2 ancorOffset = gripAncorOffset;
            // The left grip's anchor is the mirror image of the right one's across x, placing the
            // grips on slot 0 and the last slot respectively.
            ancorOffset.Set(-gripAncorOffset.x, gripAncorOffset.y);
            // Both grips start unconnected, at zero distance and disabled; ActivateGripJoint
            // supplies the body.
            m_gripJointLeft = PhysicsUtility.CreateDistanceJoint(pullPushLastChara, null, 0f, ancorOffset);
            m_gripJointLeft.enabled = false;
            
            GameObject pullPushFirstChara = m_physicsSlotList[m_physicsSlotList.Length - 1];
            m_gripJointRight = PhysicsUtility.CreateDistanceJoint(pullPushFirstChara, null, 0f, gripAncorOffset);
            m_gripJointRight.enabled = false;
        }
    }
}
