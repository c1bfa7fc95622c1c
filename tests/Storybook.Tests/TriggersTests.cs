/*
 * Checks the trigger components (hidden volumes, pressure plates, levers and a dispatcher). Each
 * test builds them on fresh game objects, feeds simulated 2D trigger contacts and steps the engine
 * frame by frame. The result is read from the state of a listener PlayMaker FSM. Each trigger
 * reports to one FSMTriggerListener whose FSM from Listener turns enter, exit and a repeated enter
 * into distinct state names, so the final name tells whether and how often the trigger fired. The
 * checkpoint tests activate a checkpoint, change the trigger, signal a quick respawn and then
 * check which state came back.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Storybook.Behaviours;
using Storybook.Triggers;
using Storybook.Triggers.Actions;
using Storybook.Triggers.Base;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so the constructor and Dispose bracket each
    /// test with a world reset and no objects carry over. Dispose also resets input, which the
    /// lever tests drive through BrigadeInputManager.
    /// </summary>
    public class TriggersTests : IDisposable
    {
        /// <summary>
        /// Physics layer index of the hero body. Masks are built as 1 &lt;&lt; HERO, so only bit 8
        /// (value 256) passes, and a body on HERO + 1 (layer 9) falls outside the mask.
        /// </summary>
        private const int HERO = 8;

        public TriggersTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
            Host.ResetInput();
        }

        /// <summary>A listener FSM: Outside --TriggerEntered--> Inside --TriggerExit--> Outside; a second TriggerEntered goes to Again.</summary>
        private static FSMTriggerListener Listener(out PlayMakerFSM fsm)
        {
            PlayMakerFSM target = new GameObject("DoorFsm").AddComponent<PlayMakerFSM>();
            // The tests rely on Outside, the first state added, being active before any event
            // arrives.
            target.Fsm.AddState("Outside").AddTransition("TriggerEntered", "Inside");
            // Again can only be reached by a second TriggerEntered with no TriggerExit in between,
            // which is how a spent one-time trigger firing again shows up.
            target.Fsm.AddState("Inside").AddTransition("TriggerExit", "Outside").AddTransition("TriggerEntered", "Again");
            target.Fsm.AddState("Again");
            fsm = target;
            // The listener is the only link between a trigger and this FSM. targetFSM is set in
            // the configure callback handed to Host.Build.
            return Host.Build<FSMTriggerListener>(l => l.targetFSM = target);
        }

        private static HiddenTrigger Hidden(TriggerListener listener, bool oneTime, GameEventObserver observer = null)
        {
            return Host.Build<HiddenTrigger>(t =>
            {
                t.collider2d = t.gameObject.AddComponent<BoxCollider2D>();
                t.collisionMask = 1 << HERO;
                t.listeners = new List<TriggerListener> { listener };
                t.oneTime = oneTime;
                // A plain GameEventObserver is used when the caller passes none. Only the
                // checkpoint tests pass Host.Observer(), and only they expect the trigger's state
                // to be saved and restored.
                t.mGameEventObserver = observer ?? new GameEventObserver();
            });
        }

        private static Collider2D Hero()
        {
            // A unit-sized hero body at the origin on the HERO layer. Contacts with it are
            // delivered explicitly through Physics2DHost.SendTrigger rather than by overlap.
            return Host.Body("Hero", HERO, Vector2.zero, Vector2.one);
        }

        /// <summary>A pressure plate whose animator goes off -> on on "active", and back off or, with a timer, through rumble.</summary>
        private static ButtonTrigger Plate(TriggerListener listener, float timer, GameEventObserver observer = null)
        {
            // These systems are built before the plate so they already exist when it is built and
            // when LoadComplete is called at the end.
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            ButtonTrigger plate = Host.Build<ButtonTrigger>(b =>
            {
                Animator animator = b.gameObject.AddComponent<Animator>();
                animator.AddState("off", 0.1f);
                animator.AddState("on", 0.1f);
                animator.AddState("rumble", 0.1f);
                // The bool parameter active drives the plate: set, it moves off to on, or rumble
                // back to on.
                animator.AddTransition("off", "on", "active", AnimatorConditionMode.If);
                animator.AddTransition("rumble", "on", "active", AnimatorConditionMode.If);
                // The release target depends on the timer. With timer 0, clearing active goes
                // straight from on to off. With 0.2 it goes from on to rumble, and only the timer
                // parameter dropping below zero moves rumble to off, so the listener stays Inside
                // while the plate rumbles.
                animator.AddTransition("on", timer > 0f ? "rumble" : "off", "active", AnimatorConditionMode.IfNot);
                animator.AddTransition("rumble", "off", "timer", AnimatorConditionMode.Less, 0f);
                b.gameObject.AddComponent<BoundingBoxUpdater>();
                // worldPositionStays is false, so the bbox_button child keeps a zero local
                // position and sits at the plate's origin.
                new GameObject("bbox_button").transform.SetParent(b.transform, false);
                // The plate's trigger collider; the tests fetch it with GetComponent<Collider2D>
                // to address contacts to the plate.
                b.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                b.collisionMask = 1 << HERO;
                b.listeners = new List<TriggerListener> { listener };
                b.timer = timer;
                b.mGameEventObserver = observer ?? new GameEventObserver();
            });
            // LoadComplete and one frame let the level finish loading before the caller sends any
            // contact.
            LevelSystem.Instance.LoadComplete();
            EngineLoop.RunFrame();
            return plate;
        }

        private static T Action<T>(GameObject trigger) where T : TriggerActionScriptBase, new()
        {
            // The new() constraint lets any trigger action type be made here. Its target is
            // wrapped in an FsmGameObject, and the caller sets the action's own fields before
            // running it in an FSM from Host.Fsm.
            T action = new T();
            action.target = new FsmGameObject { Value = trigger };
            return action;
        }

        [Fact]
        public void HiddenTriggerSendsItsFsmEventsOnEnterAndExit()
        {
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            HiddenTrigger trigger = Hidden(listener, false);
            Collider2D hero = Hero();
            EngineLoop.RunFrame();

            // A frame is run after each contact so the trigger can pass its event to the FSM
            // before the state is asserted.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, trigger.collider2d, hero);
            EngineLoop.RunFrame();
            Assert.Equal("Inside", fsm.ActiveStateName);

            Physics2DHost.SendTrigger(ContactPhase2D.Exit, trigger.collider2d, hero);
            EngineLoop.RunFrame();
            Assert.Equal("Outside", fsm.ActiveStateName);
        }

        [Fact]
        public void HiddenTriggerIgnoresOtherLayersAndFiresOnceWhenOneTime()
        {
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            HiddenTrigger trigger = Hidden(listener, true);
            Collider2D enemy = Host.Body("Enemy", HERO + 1, Vector2.zero, Vector2.one);
            Collider2D hero = Hero();
            EngineLoop.RunFrame();

            // The enemy is on layer 9, outside the mask value 256, so its enter is ignored and the
            // FSM stays Outside.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, trigger.collider2d, enemy);
            EngineLoop.RunFrame();
            Assert.Equal("Outside", fsm.ActiveStateName);

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, trigger.collider2d, hero);
            EngineLoop.RunFrame();
            Assert.Equal("Inside", fsm.ActiveStateName);
            // After a one-time trigger has fired, the exit and the next enter are not passed on.
            // Had the exit been forwarded, the FSM would read Outside rather than Inside.
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, trigger.collider2d, hero);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, trigger.collider2d, hero);
            EngineLoop.RunFrame();
            Assert.Equal("Inside", fsm.ActiveStateName);
        }

        [Fact]
        public void HiddenTriggerStateIsSavedAtACheckpointAndRestoredOnRespawn()
        {
            // Builds the respawn systems and returns the id of a checkpoint the test can activate.
            ObjectId checkpoint = Host.BuildRespawn();
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            HiddenTrigger trigger = Hidden(listener, true, Host.Observer());
            Collider2D hero = Hero();
            EngineLoop.RunFrame();

            PassAfterCheckpointThenRespawn(checkpoint, trigger, hero);

            // Saved before it fired: the spent one-time trigger fires again.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, trigger.collider2d, hero);
            EngineLoop.RunFrame();
            // Again rather than Inside shows that the respawn restored the trigger but not the
            // listener FSM, which was still Inside from the first pass.
            Assert.Equal("Again", fsm.ActiveStateName);
        }

        /// <summary>A checkpoint is reached, then the hero passes the trigger and a quick respawn follows.</summary>
        private static void PassAfterCheckpointThenRespawn(ObjectId checkpoint, HiddenTrigger trigger, Collider2D hero)
        {
            // The checkpoint is activated before the trigger fires, so anything saved reflects the
            // unused trigger. The exit and the quick respawn follow with no frame between them.
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, trigger.collider2d, hero);
            EngineLoop.RunFrame();
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, trigger.collider2d, hero);
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
        }

        [Fact]
        public void ActivateTriggerEventObserverStateStopsTheCheckpointSave()
        {
            ObjectId checkpoint = Host.BuildRespawn();
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            HiddenTrigger trigger = Hidden(listener, true, Host.Observer());
            Collider2D hero = Hero();
            // With OwnerOption set to SpecifyGameObject, the action addresses the trigger's
            // object, not the FSM's owner. activateEventObserver false is the setting under test.
            ActivateTriggerEventObserver off = new ActivateTriggerEventObserver { triggerGameObject = new FsmOwnerDefault(), activateEventObserver = false };
            off.triggerGameObject.OwnerOption = OwnerDefaultOption.SpecifyGameObject;
            off.triggerGameObject.GameObject.Value = trigger.gameObject;
            // Sending GO to the FSM built by Host.Fsm is how these tests run a single action.
            Host.Fsm("Mute", off).SendEvent("GO");

            PassAfterCheckpointThenRespawn(checkpoint, trigger, hero);

            // Muted: nothing was saved or restored, so the one-time trigger stays spent.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, trigger.collider2d, hero);
            EngineLoop.RunFrame();
            Assert.Equal("Inside", fsm.ActiveStateName);
        }

        [Fact]
        public void ButtonTriggerFollowsItsAnimatorWhilePressedAndReleased()
        {
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            ButtonTrigger plate = Plate(listener, 0f);
            Collider2D hero = Hero();
            Collider2D plateCollider = plate.GetComponent<Collider2D>();

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, plateCollider, hero);
            // The second argument bounds how many frames are run. The assert fails if the state is
            // not reached within that budget, which leaves room for the 0.1 s animator states.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Inside", 10));

            Physics2DHost.SendTrigger(ContactPhase2D.Exit, plateCollider, hero);
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Outside", 10));
        }

        [Fact]
        public void ButtonTriggerTimesOutThroughRumbleUnlessTheTimerActionTurnsItOff()
        {
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            ButtonTrigger plate = Plate(listener, 0.2f);
            Collider2D hero = Hero();
            Collider2D plateCollider = plate.GetComponent<Collider2D>();

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, plateCollider, hero);
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Inside", 10));
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, plateCollider, hero);
            // Still held while rumbling, then released after the time-out.
            for (int i = 0; i < 5; i++) { EngineLoop.RunFrame(); }
            // Five frames after the exit the plate is still rumbling, so the listener has not been
            // released yet.
            Assert.Equal("Inside", fsm.ActiveStateName);
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Outside", 30));

            // The timer switched off by an FSM state: released at once.
            TriggerTimerControlActionScript stop = Action<TriggerTimerControlActionScript>(plate.gameObject);
            stop.enable = false;
            Host.Fsm("StopTimer", stop).SendEvent("GO");
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, plateCollider, hero);
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Inside", 10));
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, plateCollider, hero);
            // A budget of 5 frames, against 30 for the timed release above, shows the release no
            // longer waits out the rumble.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Outside", 5));
        }

        [Fact]
        public void TriggerControlActionsDisableForceAndResetAPlate()
        {
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            ButtonTrigger plate = Plate(listener, 0f);
            Collider2D hero = Hero();

            TriggerStateControlActionScript disable = Action<TriggerStateControlActionScript>(plate.gameObject);
            disable.enable = false;
            Host.Fsm("Disable", disable).SendEvent("GO");
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, plate.GetComponent<Collider2D>(), hero);
            // Ten frames pass after the enter while the plate is disabled; the FSM must still read
            // Outside.
            for (int i = 0; i < 10; i++) { EngineLoop.RunFrame(); }
            Assert.Equal("Outside", fsm.ActiveStateName);

            TriggerResetActionScript reset = Action<TriggerResetActionScript>(plate.gameObject);
            Host.Fsm("Reset", reset).SendEvent("GO");
            ButtonForceTargetPresence force = Action<ButtonForceTargetPresence>(plate.gameObject);
            // Reset runs first. force = true then makes the plate behave as pressed with no
            // contact sent at all.
            force.force = true;
            PlayMakerFSM forcer = Host.Fsm("Force", force);
            forcer.SendEvent("GO");
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Inside", 10));

            force.force = false;
            // BACK and then GO run the same action state again, picking up the changed force
            // field.
            forcer.SendEvent("BACK");
            forcer.SendEvent("GO");
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Outside", 10));
        }

        [Fact]
        public void TriggerDispatcherHandsOnEachTriggerMessage()
        {
            TriggerDispatcher dispatcher = Host.Build<TriggerDispatcher>(d => d.gameObject.AddComponent<BoxCollider2D>().isTrigger = true);
            Collider2D hero = Hero();
            List<string> seen = new List<string>();
            dispatcher.m_OnTriggerEnter = c => seen.Add("enter " + c.name);
            dispatcher.m_OnTriggerExit = c => seen.Add("exit " + c.name);

            Collider2D own = dispatcher.GetComponent<Collider2D>();
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, own, hero);
            // The Stay contact adds nothing because only the enter and exit callbacks are set. The
            // list therefore holds exactly enter then exit, named after the hero's object.
            Physics2DHost.SendTrigger(ContactPhase2D.Stay, own, hero);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, own, hero);
            Assert.Equal(new[] { "enter Hero", "exit Hero" }, seen);
        }

        /// <summary>
        /// A lever over the input boot: its animator goes off -> activate -> on and on -> deactivate -> off
        /// (on -> rumble on RumbleToOff), the activate and deactivate states telling their exit; its
        /// interaction area is a trigger box with its icons.
        /// </summary>
        private static LeverTrigger Lever(TriggerListener listener, float timer, bool oneTime)
        {
            Host.BuildInputBoot();
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            Host.Build<BrigadeInputManager>(b =>
            {
                // Each timed-interaction field gets its own fresh object before the manager is
                // used.
                b.testudoTimedInteraction = new AxisButtonTimedInteraction();
                b.cometTimedInteraction = new AxisButtonTimedInteraction();
                b.timeFreezingTimedInteraction = new AxisButtonTimedInteraction();
                b.dashTimedInteraction = new AxisButtonTimedInteraction();
                b.teleportTimedInteraction = new AxisButtonTimedInteraction();
            });
            EnteringAreaBehaviour area = Host.Build<EnteringAreaBehaviour>(e =>
            {
                e.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                e.interactionIcon = new InteractionIcon { HUDSoundComponentId = new ObjectId() };
                e.interactionIcon.iconInteractionKeyboard = new GameObject("Key").AddComponent<Animator>();
                e.interactionIcon.iconInteractionPS4 = new GameObject("PS4").AddComponent<Animator>();
                e.interactionIcon.iconInteractionXBOX = new GameObject("Xbox").AddComponent<Animator>();
                e.interactionIcon.iconInteractionSWITCH = new GameObject("Switch").AddComponent<Animator>();
            }, "LeverArea");
            LeverTrigger lever = Host.Build<LeverTrigger>(l =>
            {
                // The lever's object already carries an Animator, which the callback only fetches
                // and fills; the plate, by contrast, adds its own.
                Animator animator = l.GetComponent<Animator>();
                foreach (string state in new[] { "off", "activate", "on", "deactivate", "rumble" })
                {
                    animator.AddState(state, 0.1f);
                }
                animator.AddTransition("off", "activate", "Activate");
                // Unconditioned transitions leave activate and deactivate once those states
                // finish, so every flip passes through them on its way to on or off.
                animator.AddTransition("activate", "on");
                animator.AddTransition("on", "deactivate", "Deactivate");
                animator.AddTransition("rumble", "deactivate", "Deactivate");
                animator.AddTransition("deactivate", "off");
                // Only on to rumble is guarded by RumbleToOff, and rumble can leave only through
                // Deactivate.
                animator.AddTransition("on", "rumble", "RumbleToOff");
                animator.AddBehaviour<StorybookAnimationStateBehaviour>("activate");
                animator.AddBehaviour<StorybookAnimationStateBehaviour>("deactivate");
                l.enteringAreaBehaviour = area;
                l.gameObserver = Host.Observer();
                l.listeners = new List<TriggerListener> { listener };
                l.timer = timer;
                l.oneTime = oneTime;
                // The area is shut once the lever is flipped. The first lever test waits for it to
                // reopen, while the one-time tests expect it to stay shut.
                l.disableTimeAfterInteraction = 0.2f;
            });
            EngineLoop.RunFrame();
            return lever;
        }

        /// <summary>The brigade's interaction button pressed for one frame.</summary>
        private static void Interact()
        {
            // The flag is held for exactly one frame and then cleared, so the lever sees a single
            // press.
            BrigadeInputManager.Instance.Interaction = true;
            EngineLoop.RunFrame();
            BrigadeInputManager.Instance.Interaction = false;
        }

        private static bool IsIn(LeverTrigger lever, string state)
        {
            // Reads layer 0 of the lever's animator and compares the current state by name.
            return lever.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
        }

        [Fact]
        public void LeverFlippedInsideItsAreaSendsItsFsmEventAndRevertsOnItsTimer()
        {
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            LeverTrigger lever = Lever(listener, 0.5f, false);
            Collider2D area = lever.enteringAreaBehaviour.GetComponent<Collider2D>();

            // A press before the hero is inside the area must change nothing, even after ten
            // frames.
            Interact();
            EngineLoop.RunFrames(10);
            Assert.Equal("Outside", fsm.ActiveStateName);

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, Hero());
            Interact();
            // The area is disabled immediately after the press that flips the lever.
            Assert.False(area.enabled);
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Inside", 20));
            // With a 0.5 timer the lever may already be rumbling when the FSM reads Inside, so
            // either state passes.
            Assert.True(IsIn(lever, "on") || IsIn(lever, "rumble"));

            // Up to 60 frames allow the 0.5 timer to run out and the lever to return to off.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Outside", 60));
            Assert.True(IsIn(lever, "off"));
            Assert.True(Host.RunUntil(() => area.enabled, 20));
        }

        [Fact]
        public void OneTimeLeverWaitsOutItsCooldownThenStaysWhereItWasPut()
        {
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            LeverTrigger lever = Lever(listener, 0f, true);
            Collider2D area = lever.enteringAreaBehaviour.GetComponent<Collider2D>();
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, Hero());

            // Two presses three frames apart. Whichever one lands, the lever must end on and still
            // be on twenty frames later.
            Interact();
            EngineLoop.RunFrames(3);
            Interact();
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Inside", 20));
            EngineLoop.RunFrames(20);
            Assert.True(IsIn(lever, "on"));
            Assert.Equal("Inside", fsm.ActiveStateName);

            // Used once: its area stays shut and a new press leaves it on.
            Assert.False(area.enabled);
            // A press after the lever has been used must leave the animator on.
            Interact();
            EngineLoop.RunFrames(20);
            Assert.True(IsIn(lever, "on"));
        }

        [Fact]
        public void ButtonHeldAtACheckpointIsHeldAgainAtRespawn()
        {
            ObjectId checkpoint = Host.BuildRespawn();
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            ButtonTrigger plate = Plate(listener, 0f, Host.Observer());
            Animator animator = plate.GetComponent<Animator>();
            ButtonForceTargetPresence force = Action<ButtonForceTargetPresence>(plate.gameObject);
            force.force = true;
            PlayMakerFSM forcer = Host.Fsm("Force", force);
            // The plate is forced on before the checkpoint is reached, so the saved state is
            // pressed.
            forcer.SendEvent("GO");
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Inside", 10));

            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            force.force = false;
            forcer.SendEvent("BACK");
            forcer.SendEvent("GO");
            // The animator itself is awaited here, not the FSM, because the assertion below
            // concerns the animator state.
            Assert.True(Host.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("off"), 10));

            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
            EngineLoop.RunFrames(20);
            // Twenty frames after the quick respawn the plate must be back on, even though it was
            // off just before.
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("on"));
        }

        [Fact]
        public void OneTimeLeverRestoredToBeforeItsUseCanBeFlippedAgain()
        {
            ObjectId checkpoint = Host.BuildRespawn();
            FSMTriggerListener listener = Listener(out PlayMakerFSM fsm);
            LeverTrigger lever = Lever(listener, 0f, true);
            // Adds a direct path from on to off on the Reset trigger, alongside the Deactivate
            // route through deactivate.
            lever.GetComponent<Animator>().AddTransition("on", "off", "Reset");
            Collider2D area = lever.enteringAreaBehaviour.GetComponent<Collider2D>();
            Collider2D hero = Hero();
            // The checkpoint is reached before the lever is used, so the saved state is the unused
            // lever.
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, hero);
            Interact();
            EngineLoop.RunFrames(3);
            Interact();
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Inside", 20));
            EngineLoop.RunFrames(20);
            // Its area shut with the hero inside: the engine tells the exit.
            Assert.False(area.enabled);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, area, hero);

            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
            EngineLoop.RunFrames(5);
            // Five frames after the respawn the area is open again and the lever off, matching the
            // state from before its use.
            Assert.True(area.enabled);
            Assert.True(IsIn(lever, "off"));
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, hero);
            Interact();
            EngineLoop.RunFrames(3);
            Interact();
            // Again shows the lever fired a second time while the listener FSM, which was not
            // restored, was still Inside.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Again", 20));
        }
    }
}
