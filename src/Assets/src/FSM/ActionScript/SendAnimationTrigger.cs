/*
 * Fires one Animator trigger, named by animationTrigger, on the target's Animator or on every
 * Animator under it, once on state entry, then finishes the action. OnEnter checks the input,
 * builds the trigger ObjectId and fills mAnimators, and DoTrigger then walks that array. The two
 * methods share mAnimators and mAnimationTriggerId, so DoTrigger must run after OnEnter has set
 * them.
 */
using Storybook;
using UnityEngine;
using HutongGames.PlayMaker;

namespace Assets.src.FSM.ActionScript
{
	[ActionCategory("PrileRel/Animations")]
    public class SendAnimationTrigger : FsmStateAction 
    {
        public string animationTrigger;
        public bool workOnChildren;
        public FsmGameObject target = null;

        private Animator[] mAnimators;
        /// <summary>
        /// Replaced in OnEnter with an ObjectId built from animationTrigger before any trigger is
        /// sent.
        /// </summary>
        private ObjectId mAnimationTriggerId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        public override void OnEnter()
        {
            // Returns without calling Finish or disabling the action, so the state is not moved on
            // from here.
            if(target.IsNone)
            {
                Debug.LogError("Must specify target!");
                return;
            }
            if(!string.IsNullOrEmpty(animationTrigger))
            {
                mAnimationTriggerId = new ObjectId(animationTrigger, ObjectId.Usage.Animator);
                if(workOnChildren)
                {
                    mAnimators = target.Value.GetComponentsInChildren<Animator>();
                }
                else
                {
                    // Without workOnChildren the array has exactly one slot, which holds null when
                    // the target has no Animator; DoTrigger then logs index 0 instead of throwing.
                    mAnimators = new Animator[1];
                    mAnimators[0] = target.Value.GetComponent<Animator>();
                }
                DoTrigger();
            }
            else
            {
                Debug.LogError("Invalid Animation Trigger, shutting down");
                Enabled = false;
            }
        }
        private void DoTrigger()
        {
            if(mAnimators == null)
            {
                Debug.LogError("Animators null, shutting down");
                Enabled = false;
                return;
            }
            for(int i = 0; i < mAnimators.Length; i++)
            {
                if(mAnimators[i] != null)
                {
                    mAnimators[i].SetTrigger(mAnimationTriggerId);
                }
                else
                {
                    Debug.LogError("Animator[" + i + "] is null!");
                }
            }
            Finish();
        }

    }
}
