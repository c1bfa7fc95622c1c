/*
 * Firing component for acid bullets that hands its inspector-set AcidFireParams to FiringBase when
 * default bullet parameters are not used.
 */
namespace Storybook.BulletSystem
{
    using Storybook.BulletSystem.FireParams;
    using UnityEngine;

    public class AcidFire : FiringBase
    {
        [Header("Acid bullet parameters")]
        public AcidFireParams acidFireParameters;

        protected override BaseFireParams GetParameters()
        {
            return this.acidFireParameters;
        }
    }
}
