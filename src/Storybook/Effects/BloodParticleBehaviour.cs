/*
 * Orients a set of particle-emitting child objects toward a requested angle, clears their
 * particles, and switches its own object off once the longest particle duration has passed. Awake
 * caches each owner's starting rotation, its particle system and the longest main-module duration.
 * Configure has to come after Awake because it rebuilds every rotation from those cached values.
 * OnEnable restarts the timer that Update compares against that duration.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook.Effects
{
    public class BloodParticleBehaviour : MonoBehaviour
    {
        public List<GameObject> particleSystemOwners;

        private List<ParticleSystem> m_ParticleSystems = new List<ParticleSystem>();
        private float m_MaxDuration;
        private float m_ElapsedTime;
        private List<Quaternion> m_OwnersOriginalRotation = new List<Quaternion>();

        /// <summary>
        /// Stops at the first owner without a ParticleSystem and disables this component; owners
        /// before it stay cached, so the two private lists can end up shorter than
        /// particleSystemOwners.
        /// </summary>
        public void Awake()
        {
            foreach (var ownerGo in particleSystemOwners)
            {
                m_OwnersOriginalRotation.Add(ownerGo.transform.rotation);
                var particleSys = ownerGo.GetComponent<ParticleSystem>();
                if (!particleSys)
                {
                    Debug.LogError("Cannot find Particle System in BloodParticleBehaviour config");
                    enabled = false;
                    return;
                }
                m_ParticleSystems.Add(particleSys);
                ParticleSystem.MainModule mainModule = particleSys.main;
                if (m_MaxDuration < mainModule.duration)
                {
                    m_MaxDuration = mainModule.duration;
                }
            }
        }

        /// <summary>
        /// angleOnXRad is in radians but maxAngleVariation is in degrees: with 0 and 30 the pick
        /// lies within ±15°, which is about ±0.26 rad.
        /// </summary>
        public void Configure(float angleOnXRad, float maxAngleVariation)
        {
            for (int i = 0; i < particleSystemOwners.Count; ++i)
            {
                var ownerGo = particleSystemOwners[i];

                float halfMaxAngleVariation = maxAngleVariation / 2;
                float minAngle = angleOnXRad - (Mathf.Deg2Rad * halfMaxAngleVariation);
                float maxAngle = angleOnXRad + (Mathf.Deg2Rad * halfMaxAngleVariation);
                float angle = Random.Range(maxAngle, minAngle);
                // Restoring the cached rotation first keeps repeated calls from stacking one
                // random rotation on top of another.
                ownerGo.transform.rotation = m_OwnersOriginalRotation[i];
                ownerGo.transform.rotation *= Quaternion.Euler(0, 90, Mathf.Rad2Deg * angle);
            }

            for (int i = 0; i < m_ParticleSystems.Count; ++i)
            {
                var ps = m_ParticleSystems[i];
                ps.Clear();
            }
        }

        public void OnEnable()
        {
            m_ElapsedTime = 0.0f;
        }

        public void Update()
        {
            m_ElapsedTime += Time.deltaTime;
            // Deactivating the object means OnEnable resets the timer on its next activation.
            if (m_ElapsedTime > m_MaxDuration)
            {
                gameObject.SetActive(false);
                for (int i = 0; i < m_ParticleSystems.Count; ++i)
                {
                    var ps = m_ParticleSystems[i];
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
            }
        }
    }
}
