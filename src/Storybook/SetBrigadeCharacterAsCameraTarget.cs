/*
 * Trigger listener that, when a formation enters, looks up one brigade character by CharacterId
 * and passes its transform to SetTargetAndRemoveAll, which takes no transition time. Start logs an
 * error and disables the component if Curve is missing or the id is 0.
 */
using UnityEngine;
using Storybook.Triggers;
using Storybook.CameraSystem;
using Storybook.Triggers.Base;

namespace Storybook
{
    /// <summary>
    /// Sets a brigade character as camera target.
    /// </summary>
    public class SetBrigadeCharacterAsCameraTarget : TriggerListener
    {
        [Header("Entering Curve of the New Target")]
        public AnimationCurve Curve;

        [Header("Time for transition")]
        public float TransitionTime;

        [Header("Brigade Character Id")]
        public ObjectId CharacterId;

        /// <summary>
        /// The checks run in order, so a missing Curve is reported before a bad id, and each
        /// failure stops the checks that follow.
        /// </summary>
        private void Start()
        {
            if (Curve == null)
            {
                Debug.LogError("Curve is null!");
                enabled = false;
                return;
            }

            if (CharacterId.Id == 0)
            {
                Debug.LogError("Invalid Brigade Chara selected!");
                enabled = false;
                return;
            }
        }

        public override void OnEnter(Trigger origin, GameObject target)
        {
            FormationReference brigade = target.GetComponent<FormationReference>();

            if (brigade != null)
            {
                // The ObjectId is converted to int for the brigade lookup.
                Character Charater = brigade.GetBrigade().GetCharacterById((int)CharacterId);
                CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAll(Charater.gameObject.transform);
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
