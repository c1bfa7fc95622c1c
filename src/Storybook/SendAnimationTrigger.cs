/*
 * Sets one animator trigger every time the component is enabled, on its own Animator or on those
 * of its children. Awake resolves the trigger name and collects the animators. OnEnable runs after
 * Awake and then sends the trigger.
 */
using UnityEngine;

namespace Storybook
{
    public class SendAnimationTrigger : MonoBehaviour 
    {
        public string animationTrigger;
        public bool workOnChildren;

        private ObjectId    mAnimationTriggerId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
        private Animator[]  mAnimators;

        private void Awake()
        {
	        if(!string.IsNullOrEmpty(this.animationTrigger))
	        {
		        this.mAnimationTriggerId = new ObjectId(this.animationTrigger, ObjectId.Usage.Animator);
                if(this.workOnChildren)
                {
                    // Without the includeInactive argument, only the Animators of active children
                    // are collected.
                    mAnimators = this.gameObject.GetComponentsInChildren<Animator>();
                }
                else
                {
                    mAnimators = new Animator[1];
                    mAnimators[0] = this.gameObject.GetComponent<Animator>();
                }
            }
	        else
	        {
		        // A blank trigger name switches the whole GameObject off, and no animators are
		        // collected.
		        Debug.LogError("Invalid Animation Trigger, shutting down");
		        this.gameObject.SetActive(false);
	        }
        }

        private void OnEnable()
        {
            this.DoTrigger();
        }

        private void DoTrigger()
        {
            if(this.mAnimators == null)
            {
                Debug.LogError("Animators null, shutting down");
                this.gameObject.SetActive(false);
                return;
            }

            // Null entries are logged by index and skipped; the rest still receive the trigger.
            for(int i=0; i < mAnimators.Length; ++i)
            {
                if(mAnimators[i] != null)
                {
                    this.mAnimators[i].SetTrigger(this.mAnimationTriggerId);
                }
                else
                {
                    Debug.LogError("Animator[" + i + "] is null!");
                }
            }
        }
    }
}
