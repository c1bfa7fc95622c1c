/*
 * Trigger listener for objects that carry a FormationReference. On enter it calls EnableRails with
 * InfluenceTime and the transform that TargetConfig resolves from that formation. Objects without
 * a FormationReference are ignored, and exit and stay do nothing.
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
    public class EnableRailsMode : TriggerListener
    {
        [Header("Influence Time")]
        public float InfluenceTime;

        /// <summary>
        /// Configuration for setting the camera target.
        /// </summary>
        [Header("Target Settings")]
        public CameraTargetSetter TargetConfig = new CameraTargetSetter();

        private void Start()
        {
            // Validates the target config once at start; problems are only logged and the
            // component stays enabled.
            TargetConfig.CheckConfig();
        }

        public override void OnEnter(Trigger origin, GameObject target)
        {
            FormationReference targetRef = target.GetComponent<FormationReference>();

            if (targetRef != null)
            {
                CameraSystem.CameraSystem.Instance.EnableRails(InfluenceTime, TargetConfig.GetTargetTransform(targetRef));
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
