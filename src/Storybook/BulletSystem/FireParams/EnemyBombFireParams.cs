/*
 * Inspector-serializable settings for an enemy bomb that add initial velocity, damage and
 * explosion options to the gravity-scale settings it inherits.
 */
namespace Storybook.BulletSystem.FireParams
{
    using System;
    using UnityEngine;

    [Serializable]
    public class EnemyBombFireParams : CharacterCannonFireParams
    {
        [Header("Enemy bomb")]
        public Vector2 InitialVelocity;
        public float Damage;
        public bool explodeOnContact;
        public float explosionScale;
        public float timeToExplode;

    }
}
