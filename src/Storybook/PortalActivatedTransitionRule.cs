/*
 * Transition rule that fires once per portal activation. The PortalSystem callback sets a flag,
 * and Evaluate returns the flag and clears it.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(
        fileName = "PortalUsedTransitionRule",
        menuName = "GameDB/TransitionRule/PortalActivatedTransitionRule")]
    public class PortalActivatedTransitionRule : TransitionRule
    {
        bool m_portalActivated;

        public override void Init()
        {
            PortalSystem.Instance.SubscribeToPortalActivated(OnPortalActivated);
        }

        public override void Shutdown()
        {
            PortalSystem portalSystem = PortalSystem.Instance;
            if (portalSystem != null)
            {
                portalSystem.UnsubscribeFromPortalActivated(OnPortalActivated);
            }
        }

        public override bool Evaluate()
        {
            bool result = m_portalActivated;
            // Clearing on read means several activations between two evaluations give one true
            // result.
            m_portalActivated = false;

            return result;
        }

        void OnPortalActivated(ObjectId portalType, ObjectId locationId)
        {
            m_portalActivated = true;
        }
    }
}
