/*
 * Trigger listener for objects that carry a FormationReference. On enter it calls DisableRails
 * with InfluenceTime and the transform that TargetConfig resolves from that formation. Objects
 * without a FormationReference are ignored, and exit and stay do nothing.
 */
using UnityEngine;
using Storybook.Triggers;
using Storybook.CameraSystem;
using Storybook.Triggers.Base;

namespace Storybook
{
    /// <summary>
    /// Manages the rails mode.
    /// </summary>
    public class DisableRailsMode : TriggerListener
    {
        [Header("Influence Time")]
        public float InfluenceTime;

        /// <summary>
        /// Configuration for setting the camera target.
        /// </summary>
        [Header("Target Settings")]
        public CameraTargetSetter TargetConfig = new CameraTargetSetter();

        public override void OnEnter(Trigger origin, GameObject target)
        {
            FormationReference targetRef = target.GetComponent<FormationReference>();

            if (targetRef != null)
            {
                // The target is resolved each time something enters, so it reflects the entering
                // formation at that moment.
                CameraSystem.CameraSystem.Instance.DisableRails(InfluenceTime, TargetConfig.GetTargetTransform(targetRef));
            }
        }

        public override void OnExit(Trigger origin, GameObject target)
        {
        }

        public override void OnStay(Trigger origin, GameObject target)
        {
        }
    }
}
