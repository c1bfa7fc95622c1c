/*
 * Inspector-serializable settings for a straight bullet that explodes, adding speed, maximum
 * distance and explosion scale.
 */
namespace Storybook.BulletSystem.FireParams
{
    using System;
    using UnityEngine;

    [Serializable]
    public class StraightBulletExplosionParams : BaseFireParams
    {
        [Header("Straight bullet")]
        public float speed;
        public float maxDistance;
        public float explosionScale;

    }
}
