// Stand-in for UnityEngine's 2D joints (Unity is absent): they keep their settings and joined bodies; no constraint is solved.
namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class Joint2D : Behaviour
    {
        [SerializeField]
        private Rigidbody2D m_ConnectedRigidBody;
        [SerializeField]
        private bool m_EnableCollision;
        [SerializeField]
        private float m_BreakForce = float.PositiveInfinity;
        [SerializeField]
        private float m_BreakTorque = float.PositiveInfinity;

        public Joint2D()
        {
            Physics2D.Register(this);
        }

        /// <summary>The other body (null: the joint holds to a point in the world).</summary>
        public Rigidbody2D connectedBody
        {
            get { return m_ConnectedRigidBody; }
            set { m_ConnectedRigidBody = value; }
        }

        /// <summary>Whether the two joined bodies may touch each other.</summary>
        public bool enableCollision
        {
            get { return m_EnableCollision; }
            set { m_EnableCollision = value; }
        }

        public float breakForce
        {
            get { return m_BreakForce; }
            set { m_BreakForce = value; }
        }

        public float breakTorque
        {
            get { return m_BreakTorque; }
            set { m_BreakTorque = value; }
        }

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponent<Rigidbody2D>(); }
        }

        internal bool Joins(Rigidbody2D a, Rigidbody2D b)
        {
            Rigidbody2D own = attachedRigidbody;
            Rigidbody2D other = m_ConnectedRigidBody;
            return other != null && ((own == a && other == b) || (own == b && other == a));
        }

        /// <summary>Run in each fixed step: settings set to configure themselves take the bodies' current placement.</summary>
        internal virtual void AutoConfigure()
        {
        }
    }

    public class AnchoredJoint2D : Joint2D
    {
        [SerializeField]
        private Vector2 m_Anchor = Vector2.zero;
        [SerializeField]
        private Vector2 m_ConnectedAnchor = Vector2.zero;
        [SerializeField]
        private bool m_AutoConfigureConnectedAnchor;

        protected AnchoredJoint2D(bool autoConfigureConnectedAnchor)
        {
            m_AutoConfigureConnectedAnchor = autoConfigureConnectedAnchor;
        }

        /// <summary>The joint's point, local to this body.</summary>
        public Vector2 anchor
        {
            get { return m_Anchor; }
            set { m_Anchor = value; }
        }

        /// <summary>The joint's point on the connected body (local to it), or in the world when there is none.</summary>
        public Vector2 connectedAnchor
        {
            get
            {
                if (m_AutoConfigureConnectedAnchor)
                {
                    m_ConnectedAnchor = AutoConnectedAnchor();
                }
                return m_ConnectedAnchor;
            }
            set { m_ConnectedAnchor = value; }
        }

        /// <summary>While on, connectedAnchor follows the anchor's current world point; turning it on takes that point at once, turning it off keeps it.</summary>
        public bool autoConfigureConnectedAnchor
        {
            get { return m_AutoConfigureConnectedAnchor; }
            set
            {
                m_AutoConfigureConnectedAnchor = value;
                if (value)
                {
                    m_ConnectedAnchor = AutoConnectedAnchor();
                }
            }
        }

        internal Vector2 WorldAnchor
        {
            get { return transform.TransformPoint(new Vector3(m_Anchor.x, m_Anchor.y, 0.0f)); }
        }

        internal Vector2 WorldConnectedAnchor
        {
            get
            {
                Vector2 local = connectedAnchor;
                return connectedBody != null ? (Vector2)connectedBody.transform.TransformPoint(new Vector3(local.x, local.y, 0.0f)) : local;
            }
        }

        private Vector2 AutoConnectedAnchor()
        {
            Vector2 world = WorldAnchor;
            return connectedBody != null ? (Vector2)connectedBody.transform.InverseTransformPoint(new Vector3(world.x, world.y, connectedBody.transform.position.z)) : world;
        }

        // Distance kept by spring and distance joints (unused by the others).
        [SerializeField]
        private float m_Distance = 1.0f;
        [SerializeField]
        private bool m_AutoConfigureDistance = true;

        internal float GetDistance()
        {
            if (m_AutoConfigureDistance)
            {
                m_Distance = CurrentDistance();
            }
            return m_Distance;
        }

        internal void SetDistance(float value)
        {
            m_Distance = value;
        }

        internal bool GetAutoConfigureDistance()
        {
            return m_AutoConfigureDistance;
        }

        internal void SetAutoConfigureDistance(bool value)
        {
            m_AutoConfigureDistance = value;
            if (value)
            {
                m_Distance = CurrentDistance();
            }
        }

        private float CurrentDistance()
        {
            return Mathf.Max(0.005f, (WorldConnectedAnchor - WorldAnchor).magnitude);
        }

        internal virtual bool HoldsDistance
        {
            get { return false; }
        }

        internal override void AutoConfigure()
        {
            if (m_AutoConfigureConnectedAnchor)
            {
                m_ConnectedAnchor = AutoConnectedAnchor();
            }
            if (HoldsDistance && m_AutoConfigureDistance)
            {
                m_Distance = CurrentDistance();
            }
        }
    }

    public class SpringJoint2D : AnchoredJoint2D
    {
        [SerializeField]
        private float m_Frequency = 1.0f;
        [SerializeField]
        private float m_DampingRatio = 0.0f;

        public SpringJoint2D() : base(false)
        {
        }

        /// <summary>While autoConfigureDistance is on: the current distance between the two anchor points.</summary>
        public float distance
        {
            get { return GetDistance(); }
            set { SetDistance(value); }
        }

        /// <summary>While on, distance follows the anchors' current separation; turning it on takes it at once, turning it off keeps the last value.</summary>
        public bool autoConfigureDistance
        {
            get { return GetAutoConfigureDistance(); }
            set { SetAutoConfigureDistance(value); }
        }

        internal override bool HoldsDistance
        {
            get { return true; }
        }

        public float frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }

        public float dampingRatio
        {
            get { return m_DampingRatio; }
            set { m_DampingRatio = value; }
        }
    }

    public class DistanceJoint2D : AnchoredJoint2D
    {
        [SerializeField]
        private bool m_MaxDistanceOnly;

        public DistanceJoint2D() : base(false)
        {
        }

        /// <summary>While autoConfigureDistance is on: the current distance between the two anchor points.</summary>
        public float distance
        {
            get { return GetDistance(); }
            set { SetDistance(value); }
        }

        /// <summary>While on, distance follows the anchors' current separation; turning it on takes it at once, turning it off keeps the last value.</summary>
        public bool autoConfigureDistance
        {
            get { return GetAutoConfigureDistance(); }
            set { SetAutoConfigureDistance(value); }
        }

        internal override bool HoldsDistance
        {
            get { return true; }
        }

        public bool maxDistanceOnly
        {
            get { return m_MaxDistanceOnly; }
            set { m_MaxDistanceOnly = value; }
        }
    }

    public struct JointAngleLimits2D
    {
        private float m_LowerAngle;
        private float m_UpperAngle;

        public float min
        {
            get { return m_LowerAngle; }
            set { m_LowerAngle = value; }
        }

        public float max
        {
            get { return m_UpperAngle; }
            set { m_UpperAngle = value; }
        }
    }

    public struct JointMotor2D
    {
        private float m_MotorSpeed;
        private float m_MaximumMotorTorque;

        public float motorSpeed
        {
            get { return m_MotorSpeed; }
            set { m_MotorSpeed = value; }
        }

        public float maxMotorTorque
        {
            get { return m_MaximumMotorTorque; }
            set { m_MaximumMotorTorque = value; }
        }
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        [SerializeField]
        private bool m_UseLimits;
        [SerializeField]
        private JointAngleLimits2D m_AngleLimits = new JointAngleLimits2D { min = 0.0f, max = 359.0f };
        [SerializeField]
        private bool m_UseMotor;
        [SerializeField]
        private JointMotor2D m_Motor = new JointMotor2D { motorSpeed = 0.0f, maxMotorTorque = 10000.0f };

        public HingeJoint2D() : base(true)
        {
        }

        public bool useLimits
        {
            get { return m_UseLimits; }
            set { m_UseLimits = value; }
        }

        /// <summary>Angle limits in degrees, as a copy (assign it back to change them).</summary>
        public JointAngleLimits2D limits
        {
            get { return m_AngleLimits; }
            set { m_AngleLimits = value; }
        }

        public bool useMotor
        {
            get { return m_UseMotor; }
            set { m_UseMotor = value; }
        }

        public JointMotor2D motor
        {
            get { return m_Motor; }
            set { m_Motor = value; }
        }
    }
}
