using System;
using UnityEngine;

namespace Storybook.BulletSystem.FireParams
{
    /// <summary>
    /// Acid cloud settings: it flies at speed toward the target for up to maxDistance, lives for
    /// timer seconds, hurts what it covers every damageTimeInterval seconds, and is drawn at
    /// scale.
    /// </summary>
    [Serializable]
    public class AcidFireParams : BaseFireParams
    {
        [Header("Acid parameters")]
        public float timer;
        public float damageTimeInterval;
        public float maxDistance;
        public float speed;
        public float scale = 1f;
    }
}
