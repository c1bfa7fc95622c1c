/*
 * Arrow fire settings that add a speed and a maximum distance to the common ones. The implicit
 * conversion from the FSM params returns a new default instance and copies nothing from its input.
 */
using Storybook.BulletSystem.FireParams.FSM;
using System;
using UnityEngine;

namespace Storybook.BulletSystem.FireParams
{
    [System.Serializable]
    public class ArrowFireParams : BaseFireParams
    {
        [Header("Arrow parameters")]
        public float speed;
        public float maxDistance;

        public static implicit operator ArrowFireParams(FsmArrowFireParamsWithTransform input)
        {
            ArrowFireParams res = new ArrowFireParams();
            return res;
        }
    }
}
