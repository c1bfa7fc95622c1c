// Stand-in for UnityEngine.Texture, Texture2D and Sprite (Unity is absent): sizes and rectangles kept, no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField]
        private int m_Width;
        [SerializeField]
        private int m_Height;

        protected Texture(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            EngineLoop.Register(this);
        }

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }
    }

    /// <summary>A blank texture of the given size.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height)
        {
        }
    }

    /// <summary>A rectangle of a texture shown with its pivot at the object's origin, pixelsPerUnit pixels to a world unit.</summary>
    public class Sprite : Object
    {
        private Texture2D m_texture;
        private Rect m_rect;
        private Vector2 m_pivot;
        private float m_pixelsPerUnit = 100.0f;

        private Sprite()
        {
            EngineLoop.Register(this);
        }

        /// <summary>pivot is relative to the rectangle (0.5, 0.5 is its centre), as Unity takes it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100.0f)
        {
            Sprite sprite = new Sprite();
            sprite.m_texture = texture;
            sprite.m_rect = rect;
            sprite.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_pixelsPerUnit = pixelsPerUnit;
            sprite.name = texture != null ? texture.name : "";
            return sprite;
        }

        public Texture2D texture
        {
            get { return m_texture; }
        }

        public Rect rect
        {
            get { return m_rect; }
        }

        /// <summary>In pixels from the rectangle's bottom-left corner.</summary>
        public Vector2 pivot
        {
            get { return m_pivot; }
        }

        public float pixelsPerUnit
        {
            get { return m_pixelsPerUnit; }
        }

        /// <summary>In world units around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_rect.width / m_pixelsPerUnit, m_rect.height / m_pixelsPerUnit, 0.0f);
                Vector3 center = new Vector3((m_rect.width * 0.5f - m_pivot.x) / m_pixelsPerUnit, (m_rect.height * 0.5f - m_pivot.y) / m_pixelsPerUnit, 0.0f);
                return new Bounds(center, size);
            }
        }
    }
}
