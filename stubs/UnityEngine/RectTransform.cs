// Stand-in for UnityEngine.RectTransform (Unity is absent): a UI transform with anchors, pivot and size; the anchored position follows the local position.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField]
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_SizeDelta = new Vector2(100.0f, 100.0f);
        [SerializeField]
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        /// <summary>The pivot's position relative to the anchor reference point (kept in localPosition, as Unity keeps both in step).</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReferencePoint();
                return new Vector2(localPosition.x - reference.x, localPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReferencePoint();
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
            }
        }

        /// <summary>The size beyond the distance between the anchors (the size itself when the anchors are together).</summary>
        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        /// <summary>Setting an anchor keeps the anchored position, as Unity does.</summary>
        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set
            {
                Vector2 anchored = anchoredPosition;
                m_AnchorMin = value;
                anchoredPosition = anchored;
            }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set
            {
                Vector2 anchored = anchoredPosition;
                m_AnchorMax = value;
                anchoredPosition = anchored;
            }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set
            {
                Vector2 anchored = anchoredPosition;
                m_Pivot = value;
                anchoredPosition = anchored;
            }
        }

        /// <summary>The rectangle in local space, relative to the pivot: size is sizeDelta plus the parent's size times the anchor spread.</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentRect().size;
                Vector2 size = new Vector2(
                    m_SizeDelta.x + parentSize.x * (m_AnchorMax.x - m_AnchorMin.x),
                    m_SizeDelta.y + parentSize.y * (m_AnchorMax.y - m_AnchorMin.y));
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        private Rect ParentRect()
        {
            RectTransform parentRect = parent as RectTransform;
            return parentRect != null ? parentRect.rect : new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        }

        /// <summary>Where the anchors are in the parent's space; anchors that are apart are blended by the pivot.</summary>
        private Vector2 AnchorReferencePoint()
        {
            Rect parentRect = ParentRect();
            return new Vector2(
                parentRect.xMin + parentRect.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                parentRect.yMin + parentRect.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }
    }
}
