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
    }
}
