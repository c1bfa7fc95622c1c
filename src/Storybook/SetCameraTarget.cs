/*
 * Trigger listener that validates its CameraTargetSetter at start. When an object carrying a
 * FormationReference enters, it lets that setter apply its chosen target with its transition time.
 * Objects without a FormationReference are ignored, and exit and stay do nothing.
 */
using UnityEngine;
using Storybook.Triggers;
using Storybook.CameraSystem;
using Storybook.Triggers.Base;

namespace Storybook
{
    public class SetCameraTarget : TriggerListener
    {
        /// <summary>
        /// Configuration for setting the camera target.
        /// </summary>
        [Header("Target Settings")]
        public CameraTargetSetter TargetConfig = new CameraTargetSetter();

        private void Start()
        {
            TargetConfig.CheckConfig();
        }

        public override void OnEnter(Trigger origin, GameObject target)
        {
            FormationReference targetRef = target.GetComponent<FormationReference>();

            if (targetRef != null)
            {
                // Which transform becomes the target depends on the configured TargetKind.
                TargetConfig.SetCamera(targetRef);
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
