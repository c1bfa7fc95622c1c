/*
 * Inspector-serializable settings for a bomb bullet that add launch angles, speed and explosion
 * options to the shared fire parameters.
 */
namespace Storybook.BulletSystem.FireParams
{
    using System;
    using UnityEngine;
    using Storybook.BulletSystem.FireParams.FSM;

    [Serializable]
    public class BombFireParams : BaseFireParams
    {
        [Header("Bomb parameters")]
        public float desiredlaunchAngle;
        public float maxLaunchAngle;
        public float maxSpeed;
        public float timeToExplode;
        public bool explodeOnContact;
        public float explosionScale;

        /// <summary>
        /// The conversion builds a fresh BombFireParams whose fields keep their declared defaults.
        /// </summary>
        public static implicit operator BombFireParams(FsmBombFireParamsWithTransform input)
        {
            BombFireParams result = new BombFireParams();
            return result;
        }
    }
}
