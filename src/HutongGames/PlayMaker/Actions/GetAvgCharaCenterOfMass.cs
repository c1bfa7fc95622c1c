// Gets the average characters center of mass.

using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Character)]
    [Tooltip("Gets the average characters center of mass.")]
    public class GetAvgCharaCenterOfMass : FsmStateAction
    {
        #region variables
        [RequiredField]
        [Tooltip("Brigade SceneReference ID.")]
        public FsmString brigadeStringReference;

        [RequiredField]
        public FsmVector3 storeValue;

        public bool everyFrame;

        private Storybook.IFormation m_activeFormation;

        /// <summary>
        /// Created once with an empty id and reused. OnEnter overwrites the id through SetId before
        /// each lookup.
        /// </summary>
        private Storybook.ObjectId m_brigadeRefId = new Storybook.ObjectId(string.Empty, ObjectId.Usage.Animator);

        #endregion

        public override void Reset()
        {
            base.Reset();
        }
        public override void OnEnter()
        {
            base.OnEnter();
            // Resolves the brigade through the SceneReferenceSystem singleton using the id text
            // from brigadeStringReference. A missing GameObject or Brigade component logs an error
            // and ends the action.
            m_brigadeRefId.SetId(brigadeStringReference.Value);
            GameObject brigadeGo = Storybook.SceneReferenceSystem.Instance.Get(m_brigadeRefId);
            if (brigadeGo == null)
            {
                Debug.LogError("Unable to get reference to Brigade.");
                Finish();
                return;
            }
            Brigade brigade = brigadeGo.GetComponent<Brigade>();
            if (brigade == null)
            {
                Debug.LogError("Unable to get Brigade component.");
                Finish();
                return;
            }
            // The active formation is captured only here. If the brigade switches formation while
            // this state runs, the every-frame readings keep using the formation captured on
            // entry.
            m_activeFormation = brigade.GetFormationManager().GetActiveFormation();

            // In every-frame mode nothing is written on entry. The first center of mass is stored
            // on the first OnUpdate.
            if (!everyFrame)
            {
                DoGetAvgCharaCenterOfMass();
                Finish();
            }

        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            DoGetAvgCharaCenterOfMass();
        }

        /// <summary>
        /// Copies the formation's averaged center of mass into storeValue. The averaging itself
        /// happens inside the formation.
        /// </summary>
        private void DoGetAvgCharaCenterOfMass()
        {
            storeValue.Value = m_activeFormation.GetAvgCharaCenterOfMass();
        }
    }
}
