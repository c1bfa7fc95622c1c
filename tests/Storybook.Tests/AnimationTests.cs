using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class AnimationTests : IDisposable
    {
        public AnimationTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        [Fact]
        public void SendAnimationTriggerActionFiresTheTriggerOnTheTargetAndItsChildren()
        {
            GameObject door = new GameObject("Door");
            Animator parent = door.AddComponent<Animator>();
            Animator child = new GameObject("Hinge").AddComponent<Animator>();
            child.transform.SetParent(door.transform, false);
            foreach (Animator animator in new[] { parent, child })
            {
                animator.AddState("Closed");
                animator.AddState("Open");
                animator.AddTransition("Closed", "Open", "Open");
            }

            PlayMakerFSM fsm = Host.Fsm(new Assets.src.FSM.ActionScript.SendAnimationTrigger { animationTrigger = "Open", workOnChildren = true, target = door }, "FINISHED");
            Host.RunUntil(() => false, 3);
            Assert.Equal("FINISHED", fsm.ActiveStateName);
            Assert.True(parent.GetCurrentAnimatorStateInfo(0).IsName("Open"));
            Assert.True(child.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        }
    
        [Fact]
        public void SpineActionsPlayAnAnimationReportItsCompletionAndSwapASlotAttachment()
        {
            Spine.Unity.SkeletonDataAsset asset = Host.Skeleton("jump", 0.1f);
            Spine.SkeletonData data = asset.GetSkeletonData(true);
            Spine.BoneData root = new Spine.BoneData("root", null);
            data.Bones.Add(root);
            data.Slots.Add(new Spine.SlotData("hat", root));
            data.DefaultSkin = new Spine.Skin("default");
            data.DefaultSkin.AddAttachment(0, "crown", new Spine.Attachment("crown"));
            GameObject hero = new GameObject("Hero");
            hero.SetActive(false);
            SkeletonAnimation skeleton = hero.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = asset;
            hero.SetActive(true);

            PlayMakerFSM fsm = Host.Fsm(hero, new FsmStateAction[]
            {
                new HutongGames.PlayMaker.Actions.SpineEventAction
                {
                    gameObject = Host.Target(hero), animationName = new FsmString("played"),
                    animationComplete = FsmEvent.GetFsmEvent("LANDED"), events = new System.Collections.Generic.List<HutongGames.PlayMaker.Actions.SpineEventAction.AnimEvent>(),
                },
                new HutongGames.PlayMaker.Actions.SpineAnimationAction
                {
                    gameObject = Host.Target(hero), animationCommand = HutongGames.PlayMaker.Actions.SpineAnimationAction.AnimationCommand.Set,
                    animationName = "jump", loop = false, timeScale = 1.0f, trackIndex = 0, delay = 0.0f,
                },
                new HutongGames.PlayMaker.Actions.SpineSlotAction
                {
                    gameObject = Host.Target(hero), command = HutongGames.PlayMaker.Actions.SpineSlotAction.CommandEnum.attachment,
                    slotName = "hat", attachmentName = "crown", delay = new FsmFloat { UseVariable = true }, enabled = new FsmBool { UseVariable = true },
                },
            }, "LANDED");
            fsm.FsmVariables.AddVariable(new FsmString("played"));

            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "LANDED", 30));
            Assert.Equal("jump", fsm.FsmVariables.GetFsmString("played").Value);
            Assert.Equal("crown", skeleton.skeleton.FindSlot("hat").Attachment.Name);
        }
    
        [Fact]
        public void SpineEventConditionActionWaitsForTheNamedEventAndTheBoneActionSetsTheBonesMode()
        {
            Spine.EventTimeline timeline = new Spine.EventTimeline(2);
            timeline.SetFrame(0, new Spine.Event(0.04f, new Spine.EventData("step")));
            timeline.SetFrame(1, new Spine.Event(0.12f, new Spine.EventData("hit")));
            Spine.ExposedList<Spine.Timeline> timelines = new Spine.ExposedList<Spine.Timeline>();
            timelines.Add(timeline);
            Spine.Unity.SkeletonDataAsset asset = Host.Skeleton();
            asset.GetSkeletonData(true).Animations.Add(new Spine.Animation("swing", timelines, 0.2f));
            GameObject hero = new GameObject("Hero");
            hero.SetActive(false);
            SkeletonAnimation skeleton = hero.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = asset;
            hero.SetActive(true);
            SkeletonUtilityBone bone = new GameObject("HandBone").AddComponent<SkeletonUtilityBone>();

            PlayMakerFSM step = Host.Fsm(new HutongGames.PlayMaker.Actions.SpineEventAction
            {
                gameObject = Host.Target(hero),
                events = new System.Collections.Generic.List<HutongGames.PlayMaker.Actions.SpineEventAction.AnimEvent>
                {
                    new HutongGames.PlayMaker.Actions.SpineEventAction.AnimEvent { Key = "step", Value = FsmEvent.GetFsmEvent("STEP") },
                },
            }, "STEP");
            PlayMakerFSM hit = Host.Fsm(new GameObject("Watcher"), new FsmStateAction[]
            {
                new HutongGames.PlayMaker.Actions.SpineEventConditionAction
                {
                    gameObject = Host.Target(hero), animationName = "swing", eventName = "hit", conditionEvent = FsmEvent.GetFsmEvent("HIT"),
                    eventFloat = new FsmFloat { UseVariable = true }, eventInt = new FsmInt { UseVariable = true },
                    eventString = new FsmString { UseVariable = true }, loopCount = new FsmInt { UseVariable = true },
                },
                new HutongGames.PlayMaker.Actions.SpineSkeletonBoneAction
                {
                    gameObject = Host.Target(bone.gameObject), setMode = true, mode = SkeletonUtilityBone.Mode.Override,
                    position = new FsmBool { UseVariable = true }, zPosition = new FsmBool { UseVariable = true }, rotation = false,
                    scale = new FsmBool { UseVariable = true }, flip = new FsmBool { UseVariable = true },
                    overrideAlpha = 0.5f, flipX = new FsmBool { UseVariable = true },
                },
            }, "HIT");
            EngineLoop.RunFrame();
            skeleton.state.SetAnimation(0, "swing", false);

            Assert.True(Host.RunUntil(() => step.ActiveStateName == "STEP", 20));
            Assert.Equal("Act", hit.ActiveStateName);
            Assert.True(Host.RunUntil(() => hit.ActiveStateName == "HIT", 20));
            Assert.Equal(SkeletonUtilityBone.Mode.Override, bone.mode);
            Assert.False(bone.rotation);
            Assert.Equal(0.5f, bone.overrideAlpha);
        }
    
        [Fact]
        public void SetAnimationParametersAppliesEachSetterOnlyAtItsInstant()
        {
            Animator animator = new GameObject("Hero").AddComponent<Animator>();
            animator.AddState("Idle");
            animator.AddState("Jump");
            animator.AddTransition("Idle", "Jump", "Jump");
            animator.AddTransition("Jump", "Idle", "Land");
            SetAnimationParameters setters = animator.AddBehaviour<SetAnimationParameters>("Jump");
            setters.floatParameterList = new System.Collections.Generic.List<FloatAnimationParameter>
            {
                new FloatAnimationParameter { parameterName = new ObjectId("Lift"), value = 2.0f, setOnEnter = true },
            };
            setters.intParameterList = new System.Collections.Generic.List<IntAnimationParameter>
            {
                new IntAnimationParameter { parameterName = new ObjectId("Jumps"), value = 1, setOnExit = true },
            };
            setters.boolParameterList = new System.Collections.Generic.List<BoolAnimationParameter>
            {
                new BoolAnimationParameter { parameterName = new ObjectId("Airborne"), value = true, setOnEnter = true },
            };
            setters.triggerParameterList = new System.Collections.Generic.List<TriggerAnimationParameter>
            {
                new TriggerAnimationParameter { parameterName = new ObjectId("Land"), reset = true, setOnEnter = true },
            };
            EngineLoop.RunFrame();

            animator.SetTrigger("Land");
            animator.SetTrigger("Jump");
            Host.RunUntil(() => false, 3);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Jump"));
            Assert.Equal(2.0f, animator.GetFloat("Lift"));
            Assert.True(animator.GetBool("Airborne"));
            Assert.Equal(0, animator.GetInteger("Jumps"));

            animator.SetTrigger("Land");
            Host.RunUntil(() => false, 3);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
            Assert.Equal(1, animator.GetInteger("Jumps"));
        }
    
        private class HitReceiver : AnimationEventReceiver
        {
            public readonly System.Collections.Generic.List<int> Heard = new System.Collections.Generic.List<int>();

            public override void OnAnimationEvent(ObjectId eventId)
            {
                Heard.Add(eventId.Id);
            }
        }

        [Fact]
        public void AnimationEventForwarderHandsAClipsEventToItsReceiversOnItsUpdate()
        {
            HitReceiver receiver = new GameObject("Receiver").AddComponent<HitReceiver>();
            AnimationEventForwarder forwarder = Host.Build<AnimationEventForwarder>(f =>
            {
                f.eventToForwardList = new System.Collections.Generic.List<AnimationReceiver>
                {
                    new AnimationReceiver { eventName = new ObjectId("Hit"), animationEventReceiverList = new System.Collections.Generic.List<AnimationEventReceiver> { receiver } },
                };
                Animator animator = f.gameObject.AddComponent<Animator>();
                animator.AddState(0, "Idle");
                AnimationClip swing = animator.AddState(0, "Swing", 0.1f);
                animator.AddTransition("Idle", "Swing", "Swing");
                swing.AddEvent(new AnimationEvent { time = 0.02f, functionName = "SendEvent", stringParameter = "Miss" });
                swing.AddEvent(new AnimationEvent { time = 0.04f, functionName = "SendEvent", stringParameter = "Hit" });
            });
            EngineLoop.RunFrame();

            forwarder.GetComponent<Animator>().SetTrigger("Swing");
            Assert.True(Host.RunUntil(() => receiver.Heard.Count > 0, 10));
            Host.RunUntil(() => false, 5);
            Assert.Equal(new[] { new ObjectId("Hit").Id }, receiver.Heard);
        }
    }
}
