using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Keeps an effect on a rigidbody's centre of mass in world space.
    /// </summary>
    public class RigidbodyEffectUpdater : IEffectUpdater
    {
        private Rigidbody2D m_rigidbody;

        public void Init(Rigidbody2D rigidbody)
        {
            m_rigidbody = rigidbody;
        }

        public Vector3 GetPosition()
        {
            return m_rigidbody.worldCenterOfMass;
        }
    }
}
