/*
 * Mirrors a SpecialArea's state into two Animator bools: the triggered bool is set on enter and
 * cleared on exit, and while enabled Update copies the activated flag every frame.
 */
using UnityEngine;

namespace Storybook
{
    public class SpecialAreaAnimator : MonoBehaviour

    {
        public SpecialArea specialArea;
        public Animator targetAnimator;
        public ObjectId triggeredBoolParam;
        public ObjectId activatedBoolParam;

        private void Start()
        {
            // Disabled from the start so Update runs only between enter and exit.
            enabled = false;
        }

        // Update is called once per frame
        void Update()
        {
            targetAnimator.SetBool(activatedBoolParam.Id, specialArea.SpecialAreaActivated);
        }

        public void OnSpecialAreaTriggerEnter()
        {
            enabled = true;
            targetAnimator.SetBool(triggeredBoolParam.Id, true);
        }

        public void OnSpecialAreaTriggerExit()
        {
            enabled = false;
            targetAnimator.SetBool(activatedBoolParam.Id, false);
            targetAnimator.SetBool(triggeredBoolParam.Id, false);
        }
    }
}
