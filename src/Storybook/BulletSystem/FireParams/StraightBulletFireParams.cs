/*
 * Inspector-serializable settings for a straight bullet that add speed, range and contact
 * behaviour; both contact flags default to true.
 */
namespace Storybook.BulletSystem.FireParams
{
    using System;
    using UnityEngine;
    using Storybook.BulletSystem.FireParams.FSM;

    [Serializable]
    public class StraightBulletFireParams : BaseFireParams
    {
        [Header("StraightBullet")]
        public float speed;
        public float maxDistance;
        public bool destroyOnContact = true;

        public bool stopOnDestroy = true;


        /// <summary>
        /// The conversion returns a fresh instance that holds these declared defaults.
        /// </summary>
        public static implicit operator StraightBulletFireParams(FsmStraightBulletFireParamsWithTransform input)
        {
            StraightBulletFireParams result = new StraightBulletFireParams();
            return result;
        }
    }
}
