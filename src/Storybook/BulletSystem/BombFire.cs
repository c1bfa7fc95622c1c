/*
 * Firing component for bombs that hands its inspector-set BombFireParams to FiringBase when
 * default bullet parameters are not used.
 */
namespace Storybook.BulletSystem
{
    using Storybook.BulletSystem.FireParams;
    using UnityEngine;

    public class BombFire : FiringBase
    {
        [Header("Bomb bullet parameters")]
        public BombFireParams bombFireParams;

        protected override BaseFireParams GetParameters()
        {
            return this.bombFireParams;
        }
    }
}
