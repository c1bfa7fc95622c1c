/*
 * Firing component for straight bullets that hands its inspector-set StraightBulletFireParams to
 * FiringBase when default bullet parameters are not used.
 */
namespace Storybook.BulletSystem
{
    using Storybook.BulletSystem.FireParams;
    using UnityEngine;

    public class StraightBulletFire : FiringBase
    {
        [Header("Straight bullet parameters")]
        public StraightBulletFireParams straightBulletFireParams;

        protected override BaseFireParams GetParameters()
        {
            return this.straightBulletFireParams;
        }
    }
}
