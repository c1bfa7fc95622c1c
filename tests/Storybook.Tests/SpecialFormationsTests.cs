/*
 * Drives the brigade's special formations with simulated pad input. Each test builds an input boot
 * and a special brigade through Host, taps or holds actions, and runs frames until the formation
 * manager switches the active formation. Tests cover comet and dash moves with their state events
 * and hit aborts, petrification from a damage event's freeze mask, the wheel's roll, and the
 * interaction paths that grip a crate or hang from a ring after the brigade's trigger enters a
 * special area. Dispose also writes every captured Debug log entry to the xUnit output, so a
 * test's output shows what the game logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Storybook.Tests
{
    public partial class SpecialFormationsTests : IDisposable
    {
        private readonly ITestOutputHelper m_out;

        public SpecialFormationsTests(ITestOutputHelper output)
        {
            m_out = output;
            Host.ResetWorld();
            Host.ResetInput();
        }

        public void Dispose()
        {
            foreach (Debug.Entry entry in Debug.Logs)
            {
                m_out.WriteLine(entry.type + ": " + entry.message);
            }
            Host.ResetInput();
            Host.ResetWorld();
        }

        /// <summary>Holds a Rewired button down for one frame, as a press on the pad.</summary>
        private static void Tap(int action)
        {
            // The release comes after RunFrame, so the game sees the button held for that one
            // frame. A second press needs another Tap.
            Host.Pad.SetButton(action, true);
            EngineLoop.RunFrame();
            Host.Pad.SetButton(action, false);
        }

        /// <summary>
        /// Sends one point of damage through the character's damage event. The comet and dash tests
        /// expect a parried hit to leave the move running and an unparried one to end it.
        /// </summary>
        private static void Hit(Character chara, bool parried)
        {
            DamageEvent hit = chara.damageReceivedEvent;
            hit.SetDamage(1.0f);
            hit.SetParried(parried);
            hit.SendDamageEvent();
        }

        [Fact]
        public void CometRequestedInTheAirDivesAndAnUnparriedHitAbortsItBackToTheStandardFormation()
        {
            Host.BuildInputBoot();
            // High acceleration with a max speed of 20 lets the dive pass 10 downward within the
            // 60-frame limit below.
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                m.cometFormation.cometController.cometMaxSpeed = 20.0f;
                m.cometFormation.cometController.cometAcceleration = 200.0f;
            });
            List<CometFormation.ActivationState> states = new List<CometFormation.ActivationState>();
            b.Manager.cometFormation.SubscribeToCometStateEvent(new ListenerMethod<CometFormation.ActivationState>(states.Add));

            // down and the comet button while falling: the standard controller's comet logic requests
            Host.Pad.SetAxis(InputConsts.Action.Vertical, -1.0f);
            // The vertical axis is left at -1 for the rest of the test; only the reset in Dispose
            // clears it.
            Tap(InputConsts.Action.CometButton);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.cometFormation, 3));
            Assert.Equal(new[] { CometFormation.ActivationState.ACTIVATED }, states);
            // The comet's module reports motion blocked while it dives. After the abort, the
            // standard formation's module is checked to be unblocked.
            Assert.True(b.Manager.cometFormation.GetFormationModule().IsMotionBlocked);
            Rigidbody2D first = b.Manager.cometFormation.GetCharacterInSlot(0).RigidBody;
            Assert.True(Host.RunUntil(() => first.velocity.y < -10.0f, 60));

            // a parried hit leaves the dive alone, an unparried one aborts it
            Hit(b.Characters[0], true);
            // One frame is enough to show the parried hit caused no switch.
            EngineLoop.RunFrame();
            Assert.Same(b.Manager.cometFormation, b.Active);
            Hit(b.Characters[0], false);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.standardFormation, 3));
            // states records each event in order, so the list shows one activation followed by one
            // abort and nothing else.
            Assert.Equal(new[] { CometFormation.ActivationState.ACTIVATED, CometFormation.ActivationState.ABORTED }, states);
            Assert.False(b.Manager.standardFormation.GetFormationModule().IsMotionBlocked);
        }

        [Fact]
        public void DashRequestedByTheLineControllerPushesTheBrigadeAlongTheStickUntilItsDurationEndsOrAnUnparriedHit()
        {
            Host.BuildInputBoot();
            // dashDuration of 0.5 bounds the dash. fallbackFormation points at the line, so the
            // dash returns to the line formation.
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                m.lineFormation.lineController.dashLogic.dashDuration = 0.5f;
                m.dashFormation.dashController.dashMaxSpeed = 10.0f;
                m.dashFormation.dashController.dashAcceleration = 50.0f;
                m.dashFormation.fallbackFormation = LineFormation.LINE_FORMATION_ID;
            });
            List<DashFormation.ActivationState> states = new List<DashFormation.ActivationState>();
            b.Manager.dashFormation.SubscribeToDashStateEvent(new ListenerMethod<DashFormation.ActivationState>(states.Add));
            // The dash request comes from the line controller's dash logic, so the brigade must be
            // in the line formation first.
            Tap(InputConsts.Action.LineActivation);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.lineFormation, 5));

            // dash button with the stick to the right: the line's dash logic requests, the manager accepts
            Host.Pad.SetAxis(InputConsts.Action.Horizontal, 1.0f);
            Tap(InputConsts.Action.DashActivation);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.dashFormation, 3));
            Assert.Equal(new[] { DashFormation.ActivationState.ACTIVATED }, states);
            Assert.Equal(CharacterSide.RIGHT, b.Manager.dashFormation.GetDirection());
            Assert.True(b.Manager.dashFormation.GetFormationModule().IsMotionBlocked);
            EngineLoop.RunFrame();
            // One frame after activation the first slot already moves right, matching the RIGHT
            // direction read from the stick.
            Assert.True(b.Manager.dashFormation.GetCharacterInSlot(0).RigidBody.velocity.x > 0.0f);

            // its duration spent, it falls back to the line
            Assert.False(Host.RunUntil(() => b.Active == b.Manager.lineFormation, 15));
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.lineFormation, 15));
            Assert.Equal(new[] { DashFormation.ActivationState.ACTIVATED, DashFormation.ActivationState.TERMINATED }, states);

            // to the left now; an unparried hit cuts the dash short
            Host.Pad.SetAxis(InputConsts.Action.Horizontal, -1.0f);
            Tap(InputConsts.Action.DashActivation);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.dashFormation, 3));
            Assert.Equal(CharacterSide.LEFT, b.Manager.dashFormation.GetDirection());
            Hit(b.Characters[1], false);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.lineFormation, 3));
        }
    

        [Fact]
        public void PetrifyingHitOnACharacterPetrifiesTheBrigadeBlockingMotionAndInteractionUntilItWearsOff()
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                // The brigade petrifies only for hits carrying CUSTOM_BITMASK_2. Petrification
                // lasts 0.2 and then falls back to the standard formation.
                m.brigade.brigadePetrifyMask = BitMask.CUSTOM_BITMASK_2;
                m.brigade.petrifiedTime = 0.2f;
                m.petrifiedFormation.fallbackFormation = StandardFormation.STANDARD_FORMATION_ID;
            });
            // A zero-damage hit with CUSTOM_BITMASK_1 does not match the brigade's mask, so the
            // standard formation stays active.
            DamageEvent hit = b.Characters[2].damageReceivedEvent;
            hit.SetDamage(0.0f);
            hit.SetFreezeMask(BitMask.CUSTOM_BITMASK_1);
            hit.SendDamageEvent();
            EngineLoop.RunFrame();
            Assert.Same(b.Manager.standardFormation, b.Active);

            // a hit with the brigade's petrify flag: the petrified formation is requested and accepted
            hit.SetFreezeMask(BitMask.CUSTOM_BITMASK_2);
            hit.SendDamageEvent();
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.petrifiedFormation, 3));
            Assert.True(b.Manager.petrifiedFormation.GetFormationModule().IsMotionBlocked);
            Assert.True(BrigadeInputManager.Instance.InteractionDisabled);
            // A line request during petrification must be ignored.
            Tap(InputConsts.Action.LineActivation);
            EngineLoop.RunFrame();
            Assert.Same(b.Manager.petrifiedFormation, b.Active);

            // worn off: back to the standard formation, free to move and interact
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.standardFormation, 20));
            Assert.False(BrigadeInputManager.Instance.InteractionDisabled);
            Assert.False(b.Manager.standardFormation.GetFormationModule().IsMotionBlocked);
        }
    

        [Fact]
        public void WheelButtonRollsTheEightCharactersAsAWheelAlongTheStick()
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                // charaHeightRef of 1 gives the wheel its size. The test then expects eight
                // characters and a positive radius.
                m.wheelFormation.wheelConfiguration.charaHeightRef = 1.0f;
                m.wheelFormation.fallbackFormation = StandardFormation.STANDARD_FORMATION_ID;
            });
            Tap(InputConsts.Action.WheelActivation);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.wheelFormation, 3));
            Assert.Equal(8, b.Manager.wheelFormation.GetCharacterCount());
            Rigidbody2D wheel = b.Manager.wheelFormation.wheelConfiguration.GetWheelBody();
            Assert.True(b.Manager.wheelFormation.wheelConfiguration.GetRadius() > 0.0f);

            // the stick to the right: the run logic turns the wheel clockwise and pushes it right
            Host.Pad.SetAxis(InputConsts.Action.Horizontal, 1.0f);
            // A condition that never holds makes RunUntil simply run five frames.
            Host.RunUntil(() => false, 5);
            // In Unity 2D a negative angular velocity is clockwise, which together with positive x
            // velocity means rolling right.
            Assert.True(wheel.angularVelocity < 0.0f);
            Assert.True(wheel.velocity.x > 0.0f);
            Assert.Same(b.Manager.wheelFormation, b.Active);
        }
    

        [Fact]
        public void InteractionBeforeACrateAreaMakesTheLineGripItAndSetsTheCrateMoving()
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                // The crate's SpecialArea below uses this same id, which ties the area to the
                // line's pull/push logic.
                m.lineFormation.lineController.pullPushLogic.pullPushSpecialId = new ObjectId("Pull push special");
                m.lineFormation.lineConfiguration.charaGap = 1.0f;
            });
            Tap(InputConsts.Action.LineActivation);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.lineFormation, 5));

            // a crate's pull/push area to the right, which the brigade's trigger enters
            GameObject crate = new GameObject("Crate");
            // The crate is built inactive and activated only once all its components are set, so
            // they are all present when it wakes.
            crate.SetActive(false);
            crate.transform.position = b.Manager.lineFormation.GetFormationPosition() + new Vector3(1.0f, 0.0f, 0.0f);
            Rigidbody2D body = crate.AddComponent<Rigidbody2D>();
            body.isKinematic = true;
            BoxCollider2D box = crate.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // A 20 by 200 box centred one unit right of the line covers the formation's position.
            box.size = new Vector2(20.0f, 200.0f);
            PullPushObj obj = crate.AddComponent<PullPushObj>();
            obj.pullPushBody = body;
            obj.movingMass = 3.0f;
            crate.AddComponent<PullPushObjReference>().pullPushObj = obj;
            SpecialArea area = crate.AddComponent<SpecialArea>();
            area.areaSpecialId = new ObjectId("Pull push special");
            crate.SetActive(true);
            EngineLoop.RunFrame();
            // The trigger contact is sent by hand through Physics2DHost, pairing the area's box
            // with the line's formation trigger, instead of waiting for physics.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, box, b.Manager.lineFormation.GetFormationTrigger());
            EngineLoop.RunFrame();
            Assert.True(area.SpecialAreaSelected);
            Assert.True(BrigadeInputManager.Instance.InteractionDisabled);

            Tap(InputConsts.Action.Interaction);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.pullPushFormation, 3));
            Assert.True(area.SpecialAreaActivated);
            // The grip handler is the crate's body, the same one given to
            // PullPushObj.pullPushBody.
            Assert.Same(body, b.Manager.pullPushFormation.pullPushConfiguration.GetGripHandler());
            Assert.True(Host.RunUntil(() => !body.isKinematic, 20));
            // Once moving, the body has turned non-kinematic and carries the movingMass of 3.
            Assert.Equal(3.0f, body.mass);
        }
    

        [Fact]
        public void InteractionUnderARingMakesTheColumnHangFromIt()
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m => m.columnFormation.columnConfiguration.charaHeightGap = 1.0f);
            Tap(InputConsts.Action.ColumnActivation);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.columnFormation, 5));

            // a ring's hang area above the column, which the brigade's trigger enters
            GameObject ring = new GameObject("Ring");
            ring.SetActive(false);
            // The ring sits six units above the column. Its area uses the hang logic's own special
            // id, so the column can use it.
            ring.transform.position = b.Manager.columnFormation.GetFormationPosition() + new Vector3(0.0f, 6.0f, 0.0f);
            ring.AddComponent<Rigidbody2D>().isKinematic = true;
            CircleCollider2D circle = ring.AddComponent<CircleCollider2D>();
            circle.isTrigger = true;
            SpecialArea area = ring.AddComponent<SpecialArea>();
            area.areaSpecialId = b.Manager.columnFormation.columnController.hangActivationLogic.hangSpecialId;
            ring.SetActive(true);
            EngineLoop.RunFrame();
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, circle, b.Manager.columnFormation.GetFormationTrigger());
            EngineLoop.RunFrame();
            Assert.True(area.SpecialAreaSelected);

            Tap(InputConsts.Action.Interaction);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.hangFormation, 3));
            // The switch to the hang formation comes first; the joint to the ring is then expected
            // to be enabled within 30 frames.
            Assert.True(Host.RunUntil(() => b.Manager.hangFormation.hangConfiguration.IsJointEnabled(), 30));
        }
    }
}
