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
    }
}
