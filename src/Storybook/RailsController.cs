/*
 * Trigger listener that pairs both rails calls in one zone, each with its own CameraTargetSetter.
 * Entering calls EnableRails and exiting calls DisableRails. Each config's Time serves as the
 * influence time and its resolved transform as the camera target. Only objects carrying a
 * FormationReference are handled.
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
    public class RailsController : TriggerListener
    {
        /// <summary>
        /// Configuration for setting the camera target.
        /// </summary>
        [Header("Target On Enter Rail Mode Settings")]
        public CameraTargetSetter TargetConfigOnEnter = new CameraTargetSetter();

        /// <summary>
        /// Configuration for setting the camera target.
        /// </summary>
        [Header("Target On Exit Rail Mode Settings")]
        public CameraTargetSetter TargetConfigOnExit = new CameraTargetSetter();

        public override void OnEnter(Trigger origin, GameObject target)
        {
            FormationReference targetRef = target.GetComponent<FormationReference>();

            if (targetRef != null)
            {
                // With TargetKind BRIGADE the target is the entering formation itself, while with
                // GAMEOBJECT it is the configured object no matter who entered.
                CameraSystem.CameraSystem.Instance.EnableRails(TargetConfigOnEnter.CameraSetConfig.Time, TargetConfigOnEnter.GetTargetTransform(targetRef));
            }
        }

        public override void OnExit(Trigger origin, GameObject target)
        {
            FormationReference targetRef = target.GetComponent<FormationReference>();

            if (targetRef != null)
            {
                CameraSystem.CameraSystem.Instance.DisableRails(TargetConfigOnExit.CameraSetConfig.Time, TargetConfigOnExit.GetTargetTransform(targetRef));
            }
        }

        public override void OnStay(Trigger origin, GameObject target)
        {
        }
    }
}
