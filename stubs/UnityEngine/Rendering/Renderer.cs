// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer and TrailRenderer (Unity is absent): settings kept, nothing drawn; with no art a renderer covers a blank one-unit square.
namespace UnityEngine
{
    /// <summary>A Component (not a Behaviour) with an enabled switch, as in Unity.</summary>
    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;
        [SerializeField]
        private int m_SortingOrder;
        [SerializeField]
        private Material m_SharedMaterial;
        [SerializeField]
        private Bounds m_LocalBounds = new Bounds(Vector3.zero, new Vector3(1.0f, 1.0f, 0.0f));
        [SerializeField]
        private bool m_HasLocalBounds;

        private readonly MaterialPropertyBlock m_propertyBlock = new MaterialPropertyBlock();
        private Material m_instanceMaterial;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set
            {
                m_SharedMaterial = value;
                m_instanceMaterial = null;
            }
        }

        /// <summary>This renderer's own copy of the shared material, made on first use, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (m_instanceMaterial == null && m_SharedMaterial != null)
                {
                    m_instanceMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
                    m_SharedMaterial = m_instanceMaterial;
                }
                return m_instanceMaterial;
            }
            set
            {
                m_SharedMaterial = value;
                m_instanceMaterial = value;
            }
        }

        /// <summary>Bounds in the object's own space: those of the art, or a blank one-unit square around the pivot; the host may set them.</summary>
        public Bounds localBounds
        {
            get { return m_HasLocalBounds ? m_LocalBounds : ArtBounds(); }
            set
            {
                m_LocalBounds = value;
                m_HasLocalBounds = true;
            }
        }

        internal virtual Bounds ArtBounds()
        {
            return new Bounds(Vector3.zero, new Vector3(1.0f, 1.0f, 0.0f));
        }

        /// <summary>The world-space box around localBounds as the transform places it.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds result = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    result.Encapsulate(transform.TransformPoint(corner));
                }
                return result;
            }
        }

        /// <summary>Fills the block with this renderer's per-renderer values (clearing what it held).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.m_properties.CopyFrom(m_propertyBlock.m_properties);
        }

        /// <summary>Keeps a copy of the block's values as this renderer's per-renderer values; null clears them.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_propertyBlock.Clear();
                return;
            }
            m_propertyBlock.m_properties.CopyFrom(properties.m_properties);
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField]
        private Sprite m_Sprite;
        [SerializeField]
        private Color m_Color = Color.white;
        [SerializeField]
        private bool m_FlipX;
        [SerializeField]
        private bool m_FlipY;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool flipX
        {
            get { return m_FlipX; }
            set { m_FlipX = value; }
        }

        public bool flipY
        {
            get { return m_FlipY; }
            set { m_FlipY = value; }
        }

        internal override Bounds ArtBounds()
        {
            return m_Sprite != null ? m_Sprite.bounds : base.ArtBounds();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }
}
