/*
 * Base for components that fire a bullet by id through the bullet system singleton, with each
 * subclass supplying only its parameter object.
 */
namespace Storybook.BulletSystem
{
    using UnityEngine;
    using Storybook.BulletSystem;
    using Storybook.BulletSystem.FireParams;

    public abstract class FiringBase : MonoBehaviour
    {
        [Header("Common"), Tooltip("If true use the parameter specified in the bullet prefab")]
        public bool useDefaultParameter = false;

        [Tooltip("Id of the bullet to fire")]
        public ObjectId bulletId;

        private BulletSystem m_bulletSystem;

        /// <summary>
        /// Relies on m_bulletSystem being set in Start, so it must not run before Start. When
        /// useDefaultParameter is set, null is passed as the parameters.
        /// </summary>
        public void DoFire()
        {
            if (useDefaultParameter)
            {
                m_bulletSystem.Fire(bulletId, null);
            }
            else
            {
                m_bulletSystem.Fire(bulletId, this.GetParameters());
            }
        }

        protected abstract BaseFireParams GetParameters();

        private void Start()
        {
            m_bulletSystem = BulletSystem.Instance;
        }
    }
}
