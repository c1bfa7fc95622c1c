/*
 * A PlayMaker state action that changes one slot on the owner's Spine skeleton: it either sets or
 * clears the slot's attachment, or tints the slot's colour. OnEnter resolves the target object
 * and, when a delay is given, starts a countdown that OnUpdate decreases each frame. Do performs
 * the command once and then finishes the action.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Spine")]
    [Tooltip("")]
    public class SpineSlotAction : FsmStateAction
    {
        public enum CommandEnum
        {
            attachment,
            color
        }

        [RequiredField]
        [CheckForComponent(typeof(SkeletonAnimation))]
        [Tooltip("The GameObject with an AudioSource component.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("")]
        public CommandEnum command;

        [Tooltip("")]
        public string slotName;

        [Tooltip("")]
        public string attachmentName;

        [Tooltip("")]
        public FsmColor color;

        [Tooltip("")]
        public FsmFloat delay;

        public FsmBool enabled;

        GameObject go;
        SkeletonAnimation skeletonAnimation;
        bool called;
        float ellapsedDelay;

        public override void Reset()
        {
            slotName = string.Empty;
            attachmentName = string.Empty;
            delay = new FsmFloat () { UseVariable = true };
            color = new FsmColor () { UseVariable = true };
            enabled = new FsmBool () { UseVariable = true };
            // Cleared here and again in OnEnter, so that every entry into the state can run the
            // command again.
            called = false;
            ellapsedDelay = 0f ;
        }

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            called = false;

            go = Fsm.GetOwnerDefaultTarget (gameObject);

            if (go == null) {
                Finish ();
            }else
            if(delay.IsNone){
                Do ();
            }else{
                // The countdown starts from the delay in seconds. For example, with a delay of 0.5
                // and frames of 0.2 s, the value goes 0.3, 0.1, -0.1, and Do runs on the third
                // frame.
                ellapsedDelay = delay.Value;
            }
        }


        public override void OnUpdate()
        {
            // The called flag makes Do run at most once for each entry, even after the countdown
            // has gone below zero.
            if(!delay.IsNone && !called){
                ellapsedDelay -= Time.deltaTime;

                if(ellapsedDelay <= 0f){
                    Do ();
                }
            }
        }

        void Do()
        {
            called = true;

            skeletonAnimation = go.GetComponent<SkeletonAnimation> ();


            if(skeletonAnimation){
                switch (command) {
                case CommandEnum.attachment:

                    // When enabled is None, the attachment is always set. When it is false,
                    // passing null removes whatever the slot shows.
                    if(enabled.IsNone){
                        skeletonAnimation.skeleton.SetAttachment (slotName, attachmentName);

                    }else
                    if(enabled.Value){
                        skeletonAnimation.skeleton.SetAttachment (slotName, attachmentName);
                    }else{
                        skeletonAnimation.skeleton.SetAttachment(slotName, null);
                    }

                    break;
                case CommandEnum.color:
                    Spine.Slot slot = skeletonAnimation.skeleton.FindSlot(slotName);

                    // An unknown slot name leaves the colour unchanged, with no error.
                    if(slot != null){
                        slot.SetColor(color.Value);
                    }

                    break;
                }

            }else{
                Debug.LogError("No SkeletonAnimation component found!");
            }

            // The action finishes even when no SkeletonAnimation is found, so the state is never
            // left waiting.
            Finish();
        }
    }
}
