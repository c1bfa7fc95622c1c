/*
 * Serializable fire settings shared by every bullet: a respawn flag, x-scale direction options, an
 * alignment duration, and an origin and target given either as transforms or as stored vectors and
 * rotations. Each of the four properties reads from its transform when that transform is set and
 * its force flag is off, and otherwise reads the stored value. Every setter clears the matching
 * transform, so stored values win from then on. TargetPosition can additionally be snapped to the
 * origin's y or x.
 */
using System;
using UnityEngine;

namespace Storybook.BulletSystem.FireParams
{
    [System.Serializable]
    public class BaseFireParams
    {
        [Header("Common")]
        [Tooltip("The hit character will be immediately respawned")]
        public bool immediateRespawn;

        [Tooltip("If true the X scale is computed in function of the spawning direction")]
        public bool useDirectionAsTargetXScale = false;
        [Tooltip("If true and the useDirectionAsTargetXScale is on, the x scale will be positive towards left and negative towards right")]
        public bool invertXScaleForDirection = false;

        [Header("Transform parameters")]
        public Transform originTransform = null;
        public Transform targetTransform = null;

        [Header("Target Vector parameters")]
        [Tooltip("If true the target position will have the same y coordinate of the origin")]
        [SerializeField]
        private bool m_forceHorizontal = false;
        [Tooltip("If true the target position will have the same x coordinate of the origin (forceHorizontal has more priority if both are true)")]
        [SerializeField]
        private bool m_forceVertical = false;

        [Tooltip("If true use the vector position as target even if the target transform is specified")]
        [SerializeField]
        private bool m_forceTargetVectorPosition;
        [SerializeField]
        private Vector3 m_targetPosition;

        [Tooltip("If true use targetRotation as target rotation even if the target transform is specified")]
        [SerializeField]
        private bool m_forceTargetValueRotation = false;
        [SerializeField]
        private float m_targetRotation;

        [Header("Origin Vector parameters")]

        [Tooltip("If true use the vector position as origin even if the origin transform is specified")]
        [SerializeField]
        private bool m_forceOriginVectorPosition = false;
        [SerializeField]
        private Vector3 m_originPosition;

        [Tooltip("If true use originRotation as target rotation even if the origin transform is specified")]
        [SerializeField]
        private bool m_forceOriginValueRotation = false;
        [SerializeField]
        private float m_originRotation;

        [Tooltip("If greater than zero the bullet will rotate from origin rotation to target rotation in this time")]
        public float alignToTargetDuration = -1;

        [Tooltip("If true the target angle is computed in function of the spawning direction")]
        public bool useDirectionAsTargetRotation = true;

        public Vector3 OriginPosition
        {
            get
            {
                // With originTransform at (1,2,0) and the force flag off, the result is (1,2,0).
                // With the flag on, m_originPosition is used instead.
                return originTransform != null && !m_forceOriginVectorPosition ? originTransform.position : m_originPosition;
            }

            set
            {
                // Clearing the transform also switches OriginRotation over to m_originRotation,
                // because both properties share originTransform.
                originTransform = null;
                m_originPosition = value;
            }
        }

        public Vector3 TargetPosition
        {
            get
            {
                Vector3 result = targetTransform != null && !m_forceTargetVectorPosition ? targetTransform.position : m_targetPosition;

                // Horizontal takes priority. With origin (0,5) and target (4,1), forcing
                // horizontal gives (4,5), and forcing only vertical gives (0,1).
                if (m_forceHorizontal)
                {
                    Vector3 originPosition = OriginPosition;
                    result.Set(result.x, originPosition.y, result.z);
                }
                else if (m_forceVertical)
                {
                    result.Set(OriginPosition.x, result.y, result.z);
                }

                return result;
            }

            set
            {
                targetTransform = null;
                m_targetPosition = value;
            }
        }

        public float OriginRotation
        {
            get
            {
                // A rotation read from the transform comes from eulerAngles, so it is in 0..360
                // and -90 reads as 270. A stored value is returned as it was set.
                return originTransform != null && !m_forceOriginValueRotation ? originTransform.rotation.eulerAngles.z : m_originRotation;
            }

            set
            {
                originTransform = null;
                m_originRotation = value;
            }
        }

        public float TargetRotation
        {
            get
            {
                return targetTransform != null && !m_forceTargetValueRotation ? targetTransform.rotation.eulerAngles.z : m_targetRotation;
            }

            set
            {
                // This also makes TargetPosition use m_targetPosition, because both properties
                // share targetTransform.
                targetTransform = null;
                m_targetRotation = value;
            }
        }
    }
}
