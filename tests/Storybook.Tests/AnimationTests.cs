/*
 * These tests check animation components, Animator state behaviours and PlayMaker actions on Unity
 * Animator and Spine skeletons. Each test builds GameObjects in code, along with Animator states
 * and transitions or Spine skeleton data. It then wires up the component or FSM action under test
 * and advances frames with EngineLoop.RunFrame or Host.RunUntil. Finally it checks current states,
 * parameters, slot attachments, layer weights or events received. FSM tests pass actions and a
 * final state name to Host.Fsm, then wait for ActiveStateName to reach it. The constructor and
 * Dispose both reset the world, so every test starts from an empty scene.
 */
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
            // Builds a parent animator on Door and a child animator on Hinge, each able to go from
            // Closed to Open on the Open trigger.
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

            // With workOnChildren set and the door as target, the action must trigger both the
            // door's own animator and the child hinge's.
            PlayMakerFSM fsm = Host.Fsm(new Assets.src.FSM.ActionScript.SendAnimationTrigger { animationTrigger = "Open", workOnChildren = true, target = door }, "FINISHED");
            // The predicate never holds, so this just runs a fixed number of frames, here 3.
            Host.RunUntil(() => false, 3);
            Assert.Equal("FINISHED", fsm.ActiveStateName);
            Assert.True(parent.GetCurrentAnimatorStateInfo(0).IsName("Open"));
            Assert.True(child.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        }
    
        [Fact]
        public void SpineActionsPlayAnAnimationReportItsCompletionAndSwapASlotAttachment()
        {
            // This skeleton asset has one animation, jump, lasting 0.1. A root bone, a hat slot
            // and a default skin with a crown attachment are added to its data so the slot action
            // has something to attach.
            Spine.Unity.SkeletonDataAsset asset = Host.Skeleton("jump", 0.1f);
            Spine.SkeletonData data = asset.GetSkeletonData(true);
            Spine.BoneData root = new Spine.BoneData("root", null);
            data.Bones.Add(root);
            data.Slots.Add(new Spine.SlotData("hat", root));
            data.DefaultSkin = new Spine.Skin("default");
            data.DefaultSkin.AddAttachment(0, "crown", new Spine.Attachment("crown"));
            GameObject hero = new GameObject("Hero");
            // The object is inactive while the asset is assigned, then activated, so the skeleton
            // starts with its data already set.
            hero.SetActive(false);
            SkeletonAnimation skeleton = hero.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = asset;
            hero.SetActive(true);

            // All three actions run in one state. SpineEventAction writes the playing animation's
            // name into the played variable and sends LANDED when the animation completes.
            // SpineAnimationAction plays jump once on track 0. SpineSlotAction puts crown on the
            // hat slot.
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
            // The played variable is added before any frame runs below, so the event action has a
            // string to write into.
            fsm.FsmVariables.AddVariable(new FsmString("played"));

            // jump lasts 0.1, so 30 frames leave room for it to complete and send LANDED.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "LANDED", 30));
            Assert.Equal("jump", fsm.FsmVariables.GetFsmString("played").Value);
            Assert.Equal("crown", skeleton.skeleton.FindSlot("hat").Attachment.Name);
        }
    
        [Fact]
        public void SpineEventConditionActionWaitsForTheNamedEventAndTheBoneActionSetsTheBonesMode()
        {
            // The event timeline has step at 0.04 and hit at 0.12. It is placed in a swing
            // animation lasting 0.2.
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

            // This FSM leaves for STEP as soon as the skeleton raises its step event.
            PlayMakerFSM step = Host.Fsm(new HutongGames.PlayMaker.Actions.SpineEventAction
            {
                gameObject = Host.Target(hero),
                events = new System.Collections.Generic.List<HutongGames.PlayMaker.Actions.SpineEventAction.AnimEvent>
                {
                    new HutongGames.PlayMaker.Actions.SpineEventAction.AnimEvent { Key = "step", Value = FsmEvent.GetFsmEvent("STEP") },
                },
            }, "STEP");
            // The second FSM waits for hit during swing, then sets the bone to Override mode with
            // rotation off and overrideAlpha 0.5. The bone action only runs after the condition
            // has sent HIT.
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
            // swing is started once, without looping, after a frame has let both FSMs enter their
            // first state.
            skeleton.state.SetAnimation(0, "swing", false);

            Assert.True(Host.RunUntil(() => step.ActiveStateName == "STEP", 20));
            // step fires at 0.04, before hit at 0.12, so at this point the hit FSM must still be
            // in its action state, Act.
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
            // The setters are attached to the Jump state, so each one runs when Jump is entered or
            // exited.
            SetAnimationParameters setters = animator.AddBehaviour<SetAnimationParameters>("Jump");
            // Lift and Airborne are set on entering Jump, Jumps only on exit, and the Land trigger
            // is reset on entering Jump.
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

            // Land is set before Jump so the reset on entering Jump can clear it. A Land trigger
            // left over would otherwise take Jump straight back to Idle, and the assert that Jump
            // is current would fail.
            animator.SetTrigger("Land");
            animator.SetTrigger("Jump");
            Host.RunUntil(() => false, 3);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Jump"));
            Assert.Equal(2.0f, animator.GetFloat("Lift"));
            Assert.True(animator.GetBool("Airborne"));
            // Jumps is still 0 because its setter runs only on exit.
            Assert.Equal(0, animator.GetInteger("Jumps"));

            animator.SetTrigger("Land");
            Host.RunUntil(() => false, 3);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
            // Leaving Jump for Idle runs the exit setter, so Jumps becomes 1.
            Assert.Equal(1, animator.GetInteger("Jumps"));
        }
    
        /// <summary>
        /// Records the id of each event it receives, in order, so the test can check exactly which
        /// events arrived.
        /// </summary>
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
                // The Swing clip lasts 0.1 and has two SendEvent calls, Miss at 0.02 and Hit at
                // 0.04. Only Hit has a receiver.
                AnimationClip swing = animator.AddState(0, "Swing", 0.1f);
                animator.AddTransition("Idle", "Swing", "Swing");
                swing.AddEvent(new AnimationEvent { time = 0.02f, functionName = "SendEvent", stringParameter = "Miss" });
                swing.AddEvent(new AnimationEvent { time = 0.04f, functionName = "SendEvent", stringParameter = "Hit" });
            });
            EngineLoop.RunFrame();

            forwarder.GetComponent<Animator>().SetTrigger("Swing");
            Assert.True(Host.RunUntil(() => receiver.Heard.Count > 0, 10));
            // Five more frames show that nothing else, Miss included, reaches the receiver.
            Host.RunUntil(() => false, 5);
            Assert.Equal(new[] { new ObjectId("Hit").Id }, receiver.Heard);
        }
    
        /// <summary>
        /// Animations are passed as alternating name and length, as in Spined("Sequence", "a",
        /// 0.1f, "b", 0.1f). The object is inactive while the asset is assigned, then activated.
        /// </summary>
        private static SkeletonAnimation Spined(string name, params object[] animations)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            SkeletonAnimation skeleton = go.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = Host.Skeleton(animations);
            go.SetActive(true);
            return skeleton;
        }

        [Fact]
        public void StateBehavioursSetLayerWeightRandomParameterFrameAndReportEnterAndExit()
        {
            Animator animator = new GameObject("Hero").AddComponent<Animator>();
            animator.AddState("Idle");
            // Jump lasts 1.0 on layer 0. Layer 1 holds Rest and Wave, which switch on their own
            // triggers.
            animator.AddState("Jump", 1.0f);
            animator.AddTransition("Idle", "Jump", "Jump");
            animator.AddTransition("Jump", "Idle", "Land");
            animator.AddState(1, "Rest");
            animator.AddState(1, "Wave");
            animator.AddTransition(1, "Rest", "Wave", "Wave");
            animator.AddTransition(1, "Wave", "Rest", "Rest");
            // Two SetLayerWeight behaviours sit on Wave. The first sets weight 0.3 on enter. The
            // second runs on exit with layerWeight left at its default, and the test expects layer
            // 1 to be at 0 after Wave is left.
            SetLayerWeight raise = animator.AddBehaviour<SetLayerWeight>("Wave", 1);
            raise.layerWeight = 0.3f;
            raise.setOnEnter = true;
            animator.AddBehaviour<SetLayerWeight>("Wave", 1).setOnExit = true;
            NormalizedRandomParameter random = animator.AddBehaviour<NormalizedRandomParameter>("Jump");
            random.parameterId = new ObjectId("Mood");
            random.minParameterValue = 2.0f;
            random.maxParameterValue = 4.0f;
            // Reads the Frame parameter on entering Jump. With Frame at 0.5, Jump is expected to
            // be just past half its length after three frames.
            SetAnimationFrame frame = animator.AddBehaviour<SetAnimationFrame>("Jump");
            frame.frameParameter = new ObjectId("Frame");
            frame.setOnEnter = true;
            Storybook.Behaviours.StorybookAnimationStateBehaviour report = animator.AddBehaviour<Storybook.Behaviours.StorybookAnimationStateBehaviour>("Jump");
            System.Collections.Generic.List<string> heard = new System.Collections.Generic.List<string>();
            // The callbacks record enter and exit in order; the final assert expects exactly one
            // of each.
            report.RegisterOnEnter((a, info, layer) => heard.Add("enter"));
            report.RegisterOnExit((a, info, layer) => heard.Add("exit"));
            EngineLoop.RunFrame();

            // Frame is set before the Jump trigger so the value is in place when Jump is entered.
            animator.SetFloat("Frame", 0.5f);
            animator.SetTrigger("Jump");
            animator.SetTrigger("Wave");
            Host.RunUntil(() => false, 3);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Jump"));
            Assert.InRange(animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 0.5f, 0.6f);
            Assert.InRange(animator.GetFloat("Mood"), 0.5f, 1.0f);
            Assert.Equal(0.3f, animator.GetLayerWeight(1));

            animator.SetTrigger("Land");
            animator.SetTrigger("Rest");
            Host.RunUntil(() => false, 3);
            Assert.Equal(0.0f, animator.GetLayerWeight(1));
            Assert.Equal(new[] { "enter", "exit" }, heard);
        }

        [Fact]
        public void SendAnimationTriggerAndAnimatedChUIFireTheirTriggerWhenEnabled()
        {
            GameObject door = new GameObject("Door");
            // Door starts inactive and Panel is made inactive, so both components fire their
            // trigger only when the objects are enabled below.
            door.SetActive(false);
            Animator hinge = new GameObject("Hinge").AddComponent<Animator>();
            hinge.transform.SetParent(door.transform, false);
            Animator panel = new GameObject("Panel").AddComponent<Animator>();
            panel.gameObject.SetActive(false);
            foreach (Animator animator in new[] { hinge, panel })
            {
                animator.AddState("Closed");
                animator.AddState("Open");
                animator.AddTransition("Closed", "Open", "Open");
            }
            SendAnimationTrigger send = door.AddComponent<SendAnimationTrigger>();
            send.animationTrigger = "Open";
            send.workOnChildren = true;
            AnimatedChUI ui = panel.gameObject.AddComponent<AnimatedChUI>();
            // The trigger is stored while the panel is inactive. The test expects it to take
            // effect once the panel is enabled.
            ui.SetTrigger("Open");

            door.SetActive(true);
            panel.gameObject.SetActive(true);
            Host.RunUntil(() => false, 4);
            Assert.True(hinge.GetCurrentAnimatorStateInfo(0).IsName("Open"));
            Assert.True(panel.GetCurrentAnimatorStateInfo(0).IsName("Open"));

            // A SendAnimationTrigger added to a fresh object with no trigger configured is
            // expected to leave that object inactive.
            SendAnimationTrigger empty = new GameObject("Empty").AddComponent<SendAnimationTrigger>();
            Assert.False(empty.gameObject.activeSelf);
        }

        [Fact]
        public void AnimationTriggerOnTriggerEventTriggersItsAnimatorsOnEnterAndExit()
        {
            GameObject gate = new GameObject("Gate");
            Animator animator = new GameObject("Bars").AddComponent<Animator>();
            animator.transform.SetParent(gate.transform, false);
            animator.AddState("Down");
            animator.AddState("Up");
            animator.AddTransition("Down", "Up", "Raise");
            animator.AddTransition("Up", "Down", "Lower");
            // The listener sits on Gate with workOnChildren set, so the child Bars animator gets
            // Raise on enter and Lower on exit.
            AnimationTriggerOnTriggerEvent listener = gate.AddComponent<AnimationTriggerOnTriggerEvent>();
            listener.triggerOnEnterEvent = "Raise";
            listener.triggerOnExitEvent = "Lower";
            listener.workOnChildren = true;
            Storybook.Triggers.HiddenTrigger trigger = Host.Build<Storybook.Triggers.HiddenTrigger>(t =>
            {
                t.collider2d = t.gameObject.AddComponent<BoxCollider2D>();
                // The mask has only bit 8 set, the same 8 passed to Host.Body for the hero, so the
                // hero's contacts pass the mask.
                t.collisionMask = 1 << 8;
                t.listeners = new System.Collections.Generic.List<Storybook.Triggers.Base.TriggerListener> { listener };
                t.mGameEventObserver = new GameEventObserver();
            });
            Collider2D hero = Host.Body("Hero", 8, Vector2.zero, Vector2.one);
            EngineLoop.RunFrame();

            // Physics2DHost delivers the enter and exit contacts directly, with no need to move
            // bodies.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, trigger.collider2d, hero);
            Host.RunUntil(() => false, 3);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Up"));
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, trigger.collider2d, hero);
            Host.RunUntil(() => false, 3);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Down"));
        }

        [Fact]
        public void DirectionAndEffortInputsWriteTheHerosMovementAndHealthToItsAnimator()
        {
            Character hero = Host.Target("Hero", 0, Vector2.zero);
            Animator animator = hero.gameObject.AddComponent<Animator>();
            animator.AddState("Idle");
            PlayMakerFSM damage = Host.Fsm(new GameObject("Damage"), new FsmStateAction[0]);
            // Initial and Current health both start at 10.
            damage.FsmVariables.AddVariable(new FsmFloat("Initial") { Value = 10.0f });
            damage.FsmVariables.AddVariable(new FsmFloat("Current") { Value = 10.0f });
            Host.Build<DirectionToAnimator>(d =>
            {
                Host.Set(d, "character", hero);
                Host.Set(d, "animator", animator);
                Host.Set(d, "horizontalParameterId", new ObjectId("H"));
                Host.Set(d, "verticalParameterId", new ObjectId("V"));
                d.transform.SetParent(hero.transform, false);
            });
            Host.Build<EffortAnimationInput>(e =>
            {
                e.charaAnimator = animator;
                e.effortParameterId = new ObjectId("Effort");
                e.damageFSM = damage;
                e.initialHealthVariable = "Initial";
                e.currentHealthVariable = "Current";
            });
            EngineLoop.RunFrame();

            // The hero moves to x = -3 and health drops to 4 of 10. The test expects H = -1, V =
            // 0, a negative x scale for the hero, and Effort 0.4, which is 4 / 10.
            hero.transform.position = new Vector3(-3.0f, 0.0f, 0.0f);
            damage.FsmVariables.GetFsmFloat("Current").Value = 4.0f;
            EngineLoop.RunFrame();
            Assert.Equal(-1.0f, animator.GetFloat("H"));
            Assert.Equal(0.0f, animator.GetFloat("V"));
            Assert.True(hero.transform.localScale.x < 0.0f);
            Assert.Equal(0.4f, animator.GetFloat("Effort"), 4);
        }

        [Fact]
        public void GetAnimationLengthActionStoresTheNamedClipsLength()
        {
            GameObject hero = new GameObject("Hero");
            Animator animator = hero.AddComponent<Animator>();
            // There are two clips, Idle at 1.0 and Swing at 0.75. The action must pick Swing by
            // name and store 0.75 in the length variable.
            animator.AddState(0, "Idle", 1.0f);
            animator.AddState(0, "Swing", 0.75f);
            PlayMakerFSM fsm = Host.Fsm(hero, new FsmStateAction[]
            {
                new HutongGames.PlayMaker.Actions.GetAnimationLength { gameObject = Host.Target(hero), animName = "Swing", length = new FsmFloat("length") },
            }, "FINISHED");
            fsm.FsmVariables.AddVariable(new FsmFloat("length"));
            Host.RunUntil(() => fsm.ActiveStateName == "FINISHED", 5);
            Assert.Equal("FINISHED", fsm.ActiveStateName);
            Assert.Equal(0.75f, fsm.FsmVariables.GetFsmFloat("length").Value);
        }

        [Fact]
        public void SpineRandomAndSequenceComponentsQueueTheirAnimationsOneAfterAnother()
        {
            // The sequence plays a then b, each 0.1 long, and is expected to return to a after b.
            SkeletonAnimation sequence = Spined("Sequence", "a", 0.1f, "b", 0.1f);
            sequence.gameObject.AddComponent<SpineSequenceAnimation>().animations = new[] { "a", "b" };
            SkeletonAnimation random = Spined("Random", "idle", 0.1f, "wave", 0.1f);
            // The random list holds only wave, so the choice must be wave every time.
            random.gameObject.AddComponent<SpineRandomAnimation>().animations = new[] { "wave" };
            SkeletonAnimation clicked = Spined("Clicked", "idle", 0.1f, "wave", 0.1f);
            // No click happens in this test, so the component is expected to stay on its idle
            // animation.
            SpineRandomAnimationOnClick onClick = clicked.gameObject.AddComponent<SpineRandomAnimationOnClick>();
            onClick.idleAnimations = new[] { "idle" };
            onClick.randomAnimations = new[] { "wave" };

            Host.RunUntil(() => false, 3);
            Assert.Equal("a", sequence.state.GetCurrent(0).Animation.Name);
            Assert.Equal("wave", random.state.GetCurrent(0).Animation.Name);
            Assert.Equal("idle", clicked.state.GetCurrent(0).Animation.Name);
            Assert.True(Host.RunUntil(() => sequence.state.GetCurrent(0).Animation.Name == "b", 10));
            Assert.True(Host.RunUntil(() => sequence.state.GetCurrent(0).Animation.Name == "a", 10));
            Host.RunUntil(() => false, 10);
            Assert.Equal("wave", random.state.GetCurrent(0).Animation.Name);
            Assert.Equal("idle", clicked.state.GetCurrent(0).Animation.Name);
        }

        [Fact]
        public void SpineSlotPropertiesEventToUIAndJumpToFrameActOnTheSkeleton()
        {
            // A single hit event at 0.1 is placed in a swing lasting 2.0. The hat slot starts with
            // crown as its attachment.
            Spine.EventTimeline timeline = new Spine.EventTimeline(1);
            timeline.SetFrame(0, new Spine.Event(0.1f, new Spine.EventData("hit")));
            Spine.ExposedList<Spine.Timeline> timelines = new Spine.ExposedList<Spine.Timeline>();
            timelines.Add(timeline);
            Spine.Unity.SkeletonDataAsset asset = Host.Skeleton();
            Spine.SkeletonData data = asset.GetSkeletonData(true);
            data.Animations.Add(new Spine.Animation("swing", timelines, 2.0f));
            Spine.BoneData root = new Spine.BoneData("root", null);
            data.Bones.Add(root);
            Spine.SlotData hat = new Spine.SlotData("hat", root) { AttachmentName = "crown" };
            data.Slots.Add(hat);
            data.DefaultSkin = new Spine.Skin("default");
            data.DefaultSkin.AddAttachment(0, "crown", new Spine.Attachment("crown"));
            GameObject hero = new GameObject("Hero");
            hero.SetActive(false);
            SkeletonAnimation skeleton = hero.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = asset;
            SpineSlotProperties slot = hero.AddComponent<SpineSlotProperties>();
            slot.slotName = "hat";
            // The test expects the slot component to apply alpha 0.5 and leave the hat slot with
            // no attachment.
            slot.slotColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);
            int clicks = 0;
            SpineEvent2UIEvent toUI = hero.AddComponent<SpineEvent2UIEvent>();
            toUI.events = new[] { new SpineEvent2UIEvent.Spine2UI { spineEvent = "hit", uiEvent = new UnityEngine.UI.Button.ButtonClickedEvent() } };
            toUI.events[0].uiEvent.AddListener(() => clicks++);
            hero.SetActive(true);
            EngineLoop.RunFrame();
            Assert.Equal(0.5f, skeleton.skeleton.FindSlot("hat").A);
            Assert.Null(skeleton.skeleton.FindSlot("hat").Attachment);

            skeleton.state.SetAnimation(0, "swing", false);
            // Jumping to frame 30 is expected to set the track time to 1.0, past the hit at 0.1.
            // clicks staying at 0 shows the skipped event is not delivered to the UI event.
            Spine.TrackEntry entry = AnimationHelper.JumpToFrame(skeleton, 0, 30, true, true);
            Host.RunUntil(() => false, 5);
            Assert.Equal(0, clicks);
            Assert.Equal(1.0f, entry.Time, 3);

            // Replaying swing from the start passes 0.1 during play, so hit is raised once and the
            // listener counts one click.
            skeleton.state.SetAnimation(0, "swing", false);
            Host.RunUntil(() => false, 10);
            Assert.Equal(1, clicks);
        }
}
}
