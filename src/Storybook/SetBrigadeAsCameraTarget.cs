/*
 * Trigger listener that, when an object carrying a FormationReference enters, passes that object's
 * transform and TransitionTime to SetTargetAndRemoveAllAsync; exit and stay do nothing.
 */
using UnityEngine;
using Storybook.Triggers;
using Storybook.CameraSystem;
using Storybook.Triggers.Base;

namespace Storybook
{
    /// <summary>
    /// Sets the brigade as camera target.
    /// </summary>
    public class SetBrigadeAsCameraTarget : TriggerListener
    {
        [Header("Time for transition")]
        public float TransitionTime;

        public override void OnEnter(Trigger origin, GameObject target)
        {
            FormationReference brigade = target.GetComponent<FormationReference>();

            if (brigade != null)
            {
                // The FormationReference only acts as a filter, and the transform of the entering
                // object itself is passed.
                CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAllAsync(target.transform, TransitionTime);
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
