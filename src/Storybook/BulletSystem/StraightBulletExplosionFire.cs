/*
 * Firing component for exploding straight bullets that hands its inspector-set
 * StraightBulletExplosionParams to FiringBase when default bullet parameters are not used.
 */
namespace Storybook.BulletSystem
{
    using Storybook.BulletSystem.FireParams;
    using UnityEngine;

    public class StraightBulletExplosionFire : FiringBase
    {
        [Header("Straight bullet explosion parameters")]
        public StraightBulletExplosionParams straightBulletExplosionParams;

        protected override BaseFireParams GetParameters()
        {
            return this.straightBulletExplosionParams;
        }
    }
}
