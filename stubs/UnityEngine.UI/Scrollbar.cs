// Stand-in for UnityEngine.UI.Scrollbar (Unity UI is absent): keeps the handle's size, within [0, 1].
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Scrollbar : Selectable
    {
        [SerializeField]
        private float m_Size = 0.2f;

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }
    }
}
