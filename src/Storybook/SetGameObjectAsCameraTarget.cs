/*
 * Trigger listener that passes an entering object's transform to SetTargetAndRemoveAll, which
 * takes no transition time, but only when the object carries a FormationReference. Start logs an
 * error and disables the component when Curve is missing.
 */
using UnityEngine;
using Storybook.Triggers;
using Storybook.CameraSystem;
using Storybook.Triggers.Base;

namespace Storybook
{
    /// <summary>
    /// Sets the entering game object as camera target.
    /// </summary>
    public class SetGameObjectAsCameraTarget : TriggerListener
    {
        [Header("Entering Curve of the New Target")]
        public AnimationCurve Curve;

        [Header("Time for transition")]
        public float TransitionTime;

        private void Start()
        {
            if (Curve == null)
            {
                Debug.LogError("Curve is null!");
                enabled = false;
                return;
            }
        }

        public override void OnEnter(Trigger origin, GameObject target)
        {
            FormationReference obj = target.GetComponent<FormationReference>();

            if (obj != null)
            {
                // The transform of the entering object itself is passed, not anything reached
                // through its FormationReference.
                CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAll(target.transform);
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
