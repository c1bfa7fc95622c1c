/*
 * Trigger listener that calls ApplyRoomCamera on the camera system singleton whenever any object
 * enters, with no filter on the target; exit and stay do nothing.
 */
using UnityEngine;
using Storybook.Triggers;
using Storybook.CameraSystem;
using Storybook.Triggers.Base;

namespace Storybook
{
    public class ApplyRoomCamera : TriggerListener
    {
        public override void OnEnter(Trigger origin, GameObject target)
        {
            CameraSystem.CameraSystem.Instance.ApplyRoomCamera();
        }

        public override void OnExit(Trigger origin, GameObject target)
        {
        }

        public override void OnStay(Trigger origin, GameObject target)
        {
        }
    }
}
