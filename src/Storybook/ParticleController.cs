using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Starts the particle systems under this object over again, e.g. when a restored shield
    /// comes back.
    /// </summary>
    public class ParticleController : MonoBehaviour
    {
        /// <summary>
        /// Clears every particle system here and below, inactive ones included, and plays it
        /// from the beginning.
        /// </summary>
        public void DoStart()
        {
            ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < particleSystems.Length; i++)
            {
                ParticleSystem particles = particleSystems[i];
                particles.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                particles.Play(false);
            }
        }
    }
}
