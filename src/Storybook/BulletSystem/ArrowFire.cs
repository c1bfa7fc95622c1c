/*
 * Firing component for arrows that hands its inspector-set ArrowFireParams to FiringBase when
 * default bullet parameters are not used.
 */
namespace Storybook.BulletSystem
{
    using Storybook.BulletSystem.FireParams;
    using UnityEngine;

    public class ArrowFire : FiringBase
    {
        [Header("Arrow bullet parameters")]
        public ArrowFireParams arrowFireParams;

        protected override BaseFireParams GetParameters()
        {
            return arrowFireParams;
        }
    }
}
