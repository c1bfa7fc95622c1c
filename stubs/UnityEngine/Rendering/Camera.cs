// Stand-in for UnityEngine.Camera (Unity is absent): settings kept, nothing drawn; point conversions computed from its transform, projection and the screen size.
using System.Linq;

namespace UnityEngine
{
    public enum TransparencySortMode
    {
        Default = 0,
        Perspective = 1,
        Orthographic = 2,
        CustomAxis = 3,
    }

    /// <summary>
    /// Looks down its transform's forward axis. Viewport coordinates run 0..1 across the view, screen coordinates in pixels
    /// over the screen (Screen.width x Screen.height); z is the distance in front of the camera. Orthographic unless set
    /// otherwise, as a 2D game's camera is.
    /// </summary>
    public class Camera : Behaviour
    {
        [SerializeField]
        private bool m_Orthographic = true;
        [SerializeField]
        private float m_OrthographicSize = 5.0f;
        [SerializeField]
        private float m_FieldOfView = 60.0f;
        [SerializeField]
        private float m_NearClipPlane = 0.3f;
        [SerializeField]
        private float m_FarClipPlane = 1000.0f;
        [SerializeField]
        private float m_Depth;
        [SerializeField]
        private int m_CullingMask = -1;
        [SerializeField]
        private Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.0f);
        [SerializeField]
        private TransparencySortMode m_TransparencySortMode;
        private float m_aspect = -1.0f;

        /// <summary>The first enabled camera tagged "MainCamera" in an active object.</summary>
        public static Camera main
        {
            get
            {
                return EngineLoop.AllObjects().OfType<Camera>().Where(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")).OrderBy(c => c.m_Depth).FirstOrDefault();
            }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        /// <summary>Half the view's height in world units.</summary>
        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        /// <summary>Vertical field of view in degrees (perspective).</summary>
        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public float depth
        {
            get { return m_Depth; }
            set { m_Depth = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        public Color backgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
        }

        public TransparencySortMode transparencySortMode
        {
            get { return m_TransparencySortMode; }
            set { m_TransparencySortMode = value; }
        }

        /// <summary>Width over height: the screen's unless set; ResetAspect goes back to the screen's.</summary>
        public float aspect
        {
            get { return m_aspect > 0.0f ? m_aspect : (float)pixelWidth / Mathf.Max(1, pixelHeight); }
            set { m_aspect = value; }
        }

        public void ResetAspect()
        {
            m_aspect = -1.0f;
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        /// <summary>Half extents of the view at distance z in front of the camera.</summary>
        private Vector2 HalfExtents(float z)
        {
            float halfHeight = m_Orthographic ? m_OrthographicSize : z * (float)System.Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(local.z);
            if (half.x == 0.0f || half.y == 0.0f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(local.x / (2.0f * half.x) + 0.5f, local.y / (2.0f * half.y) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2.0f * half.x, (position.y - 0.5f) * 2.0f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Mathf.Max(1, pixelWidth), position.y / Mathf.Max(1, pixelHeight), position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }
    }
}
