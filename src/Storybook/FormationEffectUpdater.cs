using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Keeps an effect on the formation's average character centre of mass.
    /// </summary>
    public class FormationEffectUpdater : IEffectUpdater
    {
        private IFormation m_formation;

        public void Init(IFormation formation)
        {
            m_formation = formation;
        }

        public Vector3 GetPosition()
        {
            return m_formation.GetAvgCharaCenterOfMass();
        }
    }
}
