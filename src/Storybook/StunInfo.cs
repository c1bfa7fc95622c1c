/*
 * Inspector-editable stun settings: a stun layer bit mask, a spawn effect id, and the durations of
 * the stun and awakening phases.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public struct StunInfo
    {
        [BitMask(typeof(BitMask), typeof(StunLayerAssociation))]
        [Header("Stun Mask")]
        public BitMask stunMask;
	
        [Tooltip("Spawn effect Id")]
        public ObjectId stunEffectId;

        [Tooltip("Stun phase duration")]
        public float stunDuration;

        [Tooltip("Awakening phase duration")]
        public float awakeningDuration;

    }
}
