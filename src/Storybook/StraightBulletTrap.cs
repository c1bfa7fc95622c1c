/*
 * A FiringTrap subclass that sends its Params to the BulletSystem on each shot. When maxDistance
 * is not positive, it is set to the distance to TargetPosition.
 */
using Storybook;
using Storybook.BulletSystem.FireParams;

namespace Storybook
{
    /// <summary>
    /// Simple trap that fires bullets
    /// </summary>
    public class StraightBulletTrap : FiringTrap
    {
        #region SHARED public properties
        public StraightBulletFireParams Params;
        #endregion

        #region FiringTrap methods
        public override BaseFireParams GetParams()
        {
            return Params;
        }

        protected override void Fire()
        {
            if (Params.maxDistance <= 0)
            {
                // The value is written into Params, so it is computed only once.
                Params.maxDistance = (Params.TargetPosition - transform.position).magnitude;
            }

            m_bulletSystem.Fire(BulletId, Params);
        }
        #endregion
    }
}
