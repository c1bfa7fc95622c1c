/*
 * Each frame, once the assigned particle system has no live particles left, clears it and
 * deactivates this GameObject.
 */
using UnityEngine;

namespace Storybook
{
    public class ParticleEffect : MonoBehaviour
    {
        public ParticleSystem particleSystem;
        void Update()
        {
            if(!particleSystem.IsAlive())
            {
                particleSystem.Clear();
                gameObject.SetActive(false);
            }
        }
    }
}
