/*
 * Fires an arrow bullet through m_bulletSystem using this trap's own Params.
 */
using UnityEngine;

namespace Storybook
{
	public class ArrowBulletTrap : FiringTrap
	{
        public BulletSystem.FireParams.ArrowFireParams Params;

        public override BulletSystem.FireParams.BaseFireParams GetParams()
        {
            return Params;
        }

        protected override void Fire()
        {
            // A non-positive maxDistance becomes the distance to TargetPosition, for example 5 for
            // target (3,4) from (0,0). It is written back, so later shots keep it.
            if (Params.maxDistance <= 0)
            {
                Params.maxDistance = (Params.TargetPosition - transform.position).magnitude;
            }
            m_bulletSystem.Fire(BulletId, Params);
        }
	}
}
