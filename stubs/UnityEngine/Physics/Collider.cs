// Stand-in for UnityEngine.Collider, the 3D collider (Unity is absent): only its enabled switch, which the game toggles.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
    }
}
