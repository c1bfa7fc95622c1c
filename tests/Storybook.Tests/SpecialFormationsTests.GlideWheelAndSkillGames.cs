/*
 * Drives a special brigade frame by frame through the host harness, pressing pad buttons and axes
 * and asserting which formation is active and what bodies, gauges and animators show. The glide
 * test jumps, double jumps, then presses again in the air to switch to the glide formation. The
 * skill game test wires a game object to an area, a gauge HUD and a door trigger, then checks that
 * presses in the pyramid formation fill the gauge and that the won game's area yields to an
 * overlapping one. BuildWheelOnGround sets up the wheel on flat ground with gravity off for the
 * spin, wall jump and fall cap tests. The last test ties a time-bending animator value to a skill
 * game's fill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Storybook.Tests
{
    /// <summary>The glide, pyramid and skill game, and the wheel's spin, wall jump and fall cap.</summary>
    public partial class SpecialFormationsTests
    {
        [Fact]
        public void JumpThenDoubleJumpThenAFreshJumpPressInTheAirGlides()
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                // jumpSpeed 8 lets the double jump be recognised below by a slot speed above 7.5,
                // and doubleJumpAvailable 1 permits exactly one jump in the air.
                m.standardFormation.standardController.jumpLogic.jumpSpeed = 8.0f;
                m.standardFormation.standardController.jumpLogic.doubleJumpAvailable = 1;
                foreach (Character chara in m.brigade.allCharacterList)
                {
                    // The mask holds only the ground layer's bit, so ground checks see the ground
                    // built below and nothing else.
                    chara.terrainLayer = 1 << Host.GroundLayer;
                    chara.groundCheckerRadius = 0.45f;
                }
            });
            Vector3 at = b.Manager.standardFormation.GetFormationPosition();
            // The slab is 1 tall and centred 3 below the formation, so its top lies 2.5 below it
            // and 60 wide is far more than any motion here covers.
            Host.BuildGround(new Vector2(at.x, at.y - 3.0f), new Vector2(60.0f, 1.0f));
            // RunUntil is used both as a bounded wait that returns whether the condition held
            // within the frame count, and with a false condition simply to run that many frames.
            Assert.True(Host.RunUntil(() => b.Manager.standardFormation.IsFormationOnGround(), 100));

            // a jump from the ground, a double jump in the air: not yet a glide
            Host.Pad.SetButton(InputConsts.Action.Jump, true);
            Assert.True(Host.RunUntil(() => !b.Manager.standardFormation.IsFormationOnGround(), 10));
            // Releasing and running three frames makes the next tap a new press rather than a
            // continued hold.
            Host.Pad.SetButton(InputConsts.Action.Jump, false);
            Host.RunUntil(() => false, 3);
            Tap(InputConsts.Action.Jump);
            EngineLoop.RunFrame();
            // A vertical speed above 7.5 right after the tap shows the jump speed of 8 was applied
            // again in mid air, so this press was taken as the double jump.
            Assert.True(b.Manager.standardFormation.GetCharacterInSlot(1).RigidBody.velocity.y > 7.5f);
            Host.RunUntil(() => false, 2);
            // After the double jump the standard formation must still be the active one; only the
            // following fresh press is expected to glide.
            Assert.Same(b.Manager.standardFormation, b.Active);

            // a fresh press while still airborne: the glide logic requests, the manager accepts
            Host.Pad.SetButton(InputConsts.Action.Jump, true);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.glideFormation, 3));

            // held, the fall is kept near the glide speed instead of gathering pace; released, it ends
            Host.RunUntil(() => false, 60);
            Assert.Same(b.Manager.glideFormation, b.Active);
            // After 60 held frames the fall speed must sit between -2.5 and -1.0, which a free
            // fall of that length would have passed.
            Assert.InRange(b.Manager.glideFormation.GetCharacterInSlot(0).RigidBody.velocity.y, -2.5f, -1.0f);
            Host.Pad.SetButton(InputConsts.Action.Jump, false);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.standardFormation, 5));
        }
    

        // an icon as a scene's data gives it: an animator per device and for stop, no HUD sound
        private static InteractionIcon Icon()
        {
            // Each call makes a separate GameObject with its own Animator, so the five icon slots
            // never share an animator.
            Func<Animator> make = () => new GameObject("IconAnim").AddComponent<Animator>();
            return new InteractionIcon
            {
                iconInteractionKeyboard = make(), iconInteractionPS4 = make(), iconInteractionXBOX = make(),
                iconInteractionSWITCH = make(), iconStop = make(), HUDSoundComponentId = new ObjectId()
            };
        }

        [Fact]
        public void InteractionBeforeASkillGameMakesThePyramidWhosePressesFillTheGaugeAndTheWinFiresItsTrigger()
        {
            Host.BuildInputBoot();
            ObjectId special = new ObjectId("Mechanism special");
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                // This id equals the area's areaSpecialId set below, which is what ties the
                // interaction press to this skill game.
                m.standardFormation.standardController.mechanismActivationLogic.skillGameSpecialId = special;
                // Falling back to the standard formation is what lets the test see the brigade
                // return to standard after the game is won.
                m.pyramidFormation.fallbackFormation = StandardFormation.STANDARD_FORMATION_ID;
            });
            // Waiting for the target shape first keeps the formation position used to place the
            // machine settled.
            Assert.True(Host.RunUntil(() => b.Manager.standardFormation.IsInTargetShape(), 50));

            // the door a won game opens, and the game's gauge, icon and area by the brigade
            GameObject gate = new GameObject("Gate");
            Animator bars = gate.AddComponent<Animator>();
            bars.AddState("Down");
            bars.AddState("Up");
            // The gate starts in Down and moves to Up only on Raise, which the listener sends when
            // the door trigger fires.
            bars.AddTransition("Down", "Up", "Raise");
            AnimationTriggerOnTriggerEvent listener = gate.AddComponent<AnimationTriggerOnTriggerEvent>();
            listener.triggerOnEnterEvent = "Raise";
            Storybook.Triggers.HiddenTrigger door = Host.Build<Storybook.Triggers.HiddenTrigger>(t =>
            {
                t.collider2d = t.gameObject.AddComponent<BoxCollider2D>();
                // A mask of -1 has every bit set, so contacts on any layer pass.
                t.collisionMask = -1;
                t.listeners = new List<Storybook.Triggers.Base.TriggerListener> { listener };
                t.mGameEventObserver = new GameEventObserver();
            });
            GameObject machine = new GameObject("Machine");
            // Components on an inactive object don't run Awake or OnEnable until it is activated,
            // so the game wakes with its fields already wired.
            machine.SetActive(false);
            machine.transform.position = b.Manager.standardFormation.GetFormationPosition() + new Vector3(1.0f, 0.0f, 0.0f);
            machine.AddComponent<Rigidbody2D>().isKinematic = true;
            BoxCollider2D box = machine.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // The trigger box is 20 by 200 and placed one unit to the side of the formation, so
            // the formation lies well inside it.
            box.size = new Vector2(20.0f, 200.0f);
            SpecialArea area = machine.AddComponent<SpecialArea>();
            area.areaSpecialId = special;
            SkillGameObj game = machine.AddComponent<SkillGameObj>();
            game.gameEventObserver = new GameEventObserver();
            // A curve of zero at both ends means no depletion, so every change in the gauge comes
            // from presses alone.
            game.depletionUnitPerSec = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 0.0f));
            game.unitFillPerInteraction = 30.0f;
            game.linkedTrigger = door;
            machine.AddComponent<SkillGameObjReference>().skillGameObj = game;
            GameObject hud = new GameObject("SkillGameHUD");
            hud.SetActive(false);
            BarGauge gauge = hud.AddComponent<BarGauge>();
            // The HUD starts hidden and the gauge disabled; the test expects the game to show the
            // HUD when played and hide it on the win.
            gauge.enabled = false;
            game.skillGameHUD = hud.AddComponent<SkillGameHUD>();
            game.skillGameHUD.skillGameObject = game;
            game.skillGameHUD.pressIcon = Icon();
            game.specialAreaIcon = new GameObject("Icon").AddComponent<SpecialAreaIcon>();
            game.specialAreaIcon.specialArea = area;
            game.specialAreaIcon.specialAreaInteractionIcon = Icon();
            machine.SetActive(true);
            // a second game's area over the first, entered after it
            GameObject machine2 = new GameObject("Machine2");
            machine2.transform.position = machine.transform.position;
            machine2.AddComponent<Rigidbody2D>().isKinematic = true;
            BoxCollider2D box2 = machine2.AddComponent<BoxCollider2D>();
            box2.isTrigger = true;
            box2.size = box.size;
            SpecialArea area2 = machine2.AddComponent<SpecialArea>();
            area2.areaSpecialId = special;
            SkillGameObj game2 = machine2.AddComponent<SkillGameObj>();
            game2.gameEventObserver = new GameEventObserver();
            // The second game has no HUD, icon or trigger; it only has to become selectable once
            // the first is won.
            machine2.AddComponent<SkillGameObjReference>().skillGameObj = game2;
            // One frame lets the newly added components wake before contacts are sent.
            EngineLoop.RunFrame();
            // Entering the first box before the second is what makes the first area the selected
            // one.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, box, b.Manager.standardFormation.GetFormationTrigger());
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, box2, b.Manager.standardFormation.GetFormationTrigger());
            EngineLoop.RunFrame();
            Assert.True(area.SpecialAreaSelected);
            Assert.False(area2.SpecialAreaSelected);

            // interaction: the pyramid is made and the game shows its gauge at the start level
            Tap(InputConsts.Action.Interaction);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.pyramidFormation, 3));
            Assert.True(hud.activeSelf);
            // The gauge's private fill field is read by reflection; the start level is 0.5.
            Assert.Equal(0.5f, (float)Host.Get(gauge, "m_currentFillPercentage"), 2);
            Tap(InputConsts.Action.Interaction);
            EngineLoop.RunFrame();
            // A single press of 30 units is expected to lift the fill from 0.5 to between 0.7 and
            // 0.9.
            Assert.InRange((float)Host.Get(gauge, "m_currentFillPercentage"), 0.7f, 0.9f);

            // each press fills the gauge; full, the game is won and the door's trigger fires
            Assert.True(Host.RunUntil(() => { Tap(InputConsts.Action.Interaction); return game.IsGameWon(); }, 40));
            Assert.False(hud.activeSelf);
            // A few frames let the trigger's Raise reach the animator before its state is checked.
            Host.RunUntil(() => false, 3);
            Assert.True(bars.GetCurrentAnimatorStateInfo(0).IsName("Up"));
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.standardFormation, 150));

            // the won game's area is passed over for the second game's
            Assert.True(Host.RunUntil(() => area2.SpecialAreaSelected, 100));
            Assert.False(area.SpecialAreaSelected);
        }
    
        /// <summary>
        /// Each character gets one protection module with the given id, so the spin test can watch
        /// that module turn on and off.
        /// </summary>
        private static Host.SpecialBrigade BuildWheelOnGround(ObjectId protection)
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                m.wheelFormation.wheelConfiguration.charaHeightRef = 1.0f;
                m.wheelFormation.fallbackFormation = StandardFormation.STANDARD_FORMATION_ID;
                // With staminaDoseRequired set to 1 in the spin test, the expected cost of 2.0 is
                // one dose of this size.
                m.brigade.brigadeStatistics.staminaSingleDose = 2.0f;
                foreach (Character chara in m.brigade.allCharacterList)
                {
                    chara.terrainLayer = 1 << Host.GroundLayer;
                    chara.groundCheckerRadius = 0.45f;
                    chara.parryModule.protectionModuleList = new[] { new ProtectionModule { protectionModuleId = protection } };
                }
            });
            Tap(InputConsts.Action.WheelActivation);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.wheelFormation, 3));
            // the stand-in's bodies don't collide: the wheel rests on the ground with no gravity
            Rigidbody2D wheel = b.Manager.wheelFormation.wheelConfiguration.GetWheelBody();
            // The wheel body is added to the list of character bodies so all of them lose gravity
            // and motion together.
            foreach (Rigidbody2D body in new List<Rigidbody2D>(b.Characters.ConvertAll(c => c.RigidBody)) { wheel })
            {
                body.gravityScale = 0.0f;
                body.velocity = Vector2.zero;
            }
            Vector2 at = wheel.position;
            WheelConfiguration shape = b.Manager.wheelFormation.wheelConfiguration;
            // The ground's top is placed 0.05 inside the smaller of the two radii; for a radius of
            // 1.5 and a spinning chara radius of 2.0, under is 1.45.
            float under = Mathf.Min(shape.GetRadius(), shape.GetCharaRadius() * shape.spinningRadiusMultiplier) - 0.05f;
            // The slab is 1 tall, so centring it 0.5 lower puts its top surface exactly under
            // distance below the wheel.
            Host.BuildGround(new Vector2(at.x, at.y - under - 0.5f), new Vector2(60.0f, 1.0f));
            Assert.True(Host.RunUntil(() => b.Manager.wheelFormation.IsFormationOnGround(), 100));
            return b;
        }

        [Fact]
        public void HeldSpinChargesChoosesADirectionAndSpinsProtectedForStaminaThenExits()
        {
            ObjectId protection = new ObjectId("Spin protection module");
            Host.SpecialBrigade b = BuildWheelOnGround(protection);
            WheelSpinLogic spin = b.Manager.wheelFormation.wheelController.wheelSpinLogic;
            // Short charge and spin times keep each phase within a few frames of the waits below.
            spin.spinChargeDuration = 0.2f;
            spin.spinningDuration = 0.4f;
            // The skill is looked up in the shared skill list by the spin's special id, and its
            // dose count is set to 1.
            Brigade.SpecialManager.skillList.Find(k => k.specialId == spin.spinSpecialId).staminaDoseRequired = 1.0f;
            float stamina = b.Brigade.brigadeStatistics.CurrentStamina;
            // The UIs are turned off first, so seeing them active shows the spin logic switched
            // them on.
            spin.spinChargingUI.gameObject.SetActive(false);
            spin.spinChooseDirectionUI.gameObject.SetActive(false);
            List<WheelSpinLogic.SpinState> states = new List<WheelSpinLogic.SpinState>();
            spin.SubscribeToWheelSpinStateEvent(states.Add);
            // Shielded only when every character's single protection module is enabled.
            Func<bool> shielded = () => b.Characters.TrueForAll(c => c.parryModule.protectionModuleList[0].moduleEnabled);

            // held: the charge shows its gauge, then the direction chooser
            Host.Pad.SetAxis(InputConsts.Action.SpinActivation, 1.0f);
            Assert.True(Host.RunUntil(() => spin.IsSpinActive, 3));
            Assert.True(spin.spinChargingUI.gameObject.activeSelf);
            Assert.True(Host.RunUntil(() => spin.spinChooseDirectionUI.gameObject.activeSelf, 20));
            Assert.False(spin.spinChargingUI.gameObject.activeSelf);
            // Neither charging nor choosing a direction turns the protection on.
            Assert.False(shielded());

            // the stick to the right: the spin starts, protected, paid in stamina
            Host.Pad.SetAxis(InputConsts.Action.Horizontal, 1.0f);
            Assert.True(Host.RunUntil(shielded, 3));
            Assert.False(spin.spinChooseDirectionUI.gameObject.activeSelf);
            // One dose of 2.0 is taken from the stamina read before the spin.
            Assert.Equal(stamina - 2.0f, b.Brigade.brigadeStatistics.CurrentStamina, 2);
            Host.RunUntil(() => false, 5);
            Assert.True(b.Manager.wheelFormation.wheelConfiguration.GetWheelBody().velocity.x > 0.0f);

            // the timer ends it: the spin exits and the protection is off
            Host.Pad.SetAxis(InputConsts.Action.Horizontal, 0.0f);
            Host.Pad.SetAxis(InputConsts.Action.SpinActivation, 0.0f);
            // With a 0.4 spin duration the timer alone ends the spin within the 40 frame wait.
            Assert.True(Host.RunUntil(() => states.Contains(WheelSpinLogic.SpinState.EXITING), 40));
            Assert.False(shielded());
            // The first four recorded states must be exactly charge, choose direction, spin and
            // exit, in that order.
            Assert.Equal(new[] { WheelSpinLogic.SpinState.CHARGING, WheelSpinLogic.SpinState.CHOOSE_DIRECTION, WheelSpinLogic.SpinState.SPINNING, WheelSpinLogic.SpinState.EXITING }, states.GetRange(0, 4));
        }

        [Fact]
        public void WallJumpPressedAgainstAWallChargesSpinsAndLeapsAwayFromIt()
        {
            Host.SpecialBrigade b = BuildWheelOnGround(new ObjectId("Spin protection module"));
            WheelWallJump wallJump = b.Manager.wheelFormation.wheelController.wallJumpLogic;
            wallJump.wallJumpChargeDuration = 0.1f;
            wallJump.spinningDuration = 0.1f;
            // Speed 10 at 60 degrees gives about 5 across and 8.66 up, which the final checks of x
            // below -4 and y above 8 allow for.
            wallJump.jumpSpeed = 10.0f;
            wallJump.jumpAngle = 60.0f;
            List<WheelWallJump.WallJumpState> states = new List<WheelWallJump.WallJumpState>();
            wallJump.SubscribeToWheelWallJumpStateEvent(states.Add);

            // lifted off the ground against a wall on its right: the wheel is on the wall, in the air
            Rigidbody2D wheel = b.Manager.wheelFormation.wheelConfiguration.GetWheelBody();
            float radius = b.Manager.wheelFormation.wheelConfiguration.GetRadius();
            // Gravity is already zero, so the wheel and characters lifted 10 units stay in the
            // air.
            Vector2 at = wheel.position + new Vector2(0.0f, 10.0f);
            wheel.position = at;
            foreach (Character chara in b.Characters)
            {
                chara.RigidBody.position += new Vector2(0.0f, 10.0f);
            }
            // The wall is 1 wide, centred radius plus 0.55 to the right, so its near face lies
            // 0.05 beyond the wheel's edge.
            Host.BuildGround(new Vector2(at.x + radius + 0.55f, at.y), new Vector2(1.0f, 20.0f), "Wall");
            Assert.True(Host.RunUntil(() => b.Manager.wheelFormation.IsOnWallRight() && !b.Manager.wheelFormation.IsFormationOnGround(), 5));

            // the press: charge, spin, then the leap up and to the left, away from the wall
            Tap(InputConsts.Action.WallJumpActivation);
            Assert.True(Host.RunUntil(() => wallJump.IsWallJumpActive, 3));
            Assert.True(Host.RunUntil(() => states.Contains(WheelWallJump.WallJumpState.EXITING), 30));
            // END and WAIT_ACTIVATION are filtered out so only the active phases are compared in
            // order.
            Assert.Equal(new[] { WheelWallJump.WallJumpState.CHARGING, WheelWallJump.WallJumpState.SPINNING, WheelWallJump.WallJumpState.EXITING },
                states.FindAll(s => s != WheelWallJump.WallJumpState.END && s != WheelWallJump.WallJumpState.WAIT_ACTIVATION).ToArray());
            Assert.True(wheel.velocity.x < -4.0f);
            Assert.True(wheel.velocity.y > 8.0f);
        }

        [Fact]
        public void AWheelFallingFasterThanItsCapIsSlowedToTheCap()
        {
            Host.SpecialBrigade b = BuildWheelOnGround(new ObjectId("Spin protection module"));
            b.Manager.wheelFormation.wheelController.wheelMaxFallSpeedLogic.maxFallSpeed = 5.0f;
            Rigidbody2D wheel = b.Manager.wheelFormation.wheelConfiguration.GetWheelBody();
            // Both the wheel at -12 and the characters at -9 fall faster than the cap of 5.
            wheel.velocity = new Vector2(0.0f, -12.0f);
            b.Characters.ForEach(c => c.RigidBody.velocity = new Vector2(1.0f, -9.0f));
            EngineLoop.RunFrame();
            Assert.Equal(-5.0f, wheel.velocity.y, 1);
            Assert.All(b.Characters, c => Assert.Equal(-5.0f, c.RigidBody.velocity.y, 1));
            // Only the vertical speed is capped; the characters' sideways speed of 1 is kept.
            Assert.Equal(1.0f, b.Characters[0].RigidBody.velocity.x, 1);

            // a fall under the cap is left alone
            wheel.velocity = new Vector2(0.0f, -3.0f);
            EngineLoop.RunFrame();
            Assert.Equal(-3.0f, wheel.velocity.y, 1);
        }

        [Fact]
        public void TimeBendingFollowsItsSkillGamesFillWhilePlayedDepletesWhenStoppedAndIsFullWhenWon()
        {
            Host.BuildInputBoot();
            Host.Build<SaveSystem>();
            GameObject machine = new GameObject("Clock");
            machine.SetActive(false);
            SkillGameObj game = machine.AddComponent<SkillGameObj>();
            game.gameEventObserver = new GameEventObserver();
            game.depletionUnitPerSec = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 0.0f));
            // At 3 units per interaction, ten presses fill the gauge partly without winning it.
            game.unitFillPerInteraction = 3.0f;
            game.specialAreaIcon = new GameObject("Icon").AddComponent<SpecialAreaIcon>();
            GameObject hud = new GameObject("SkillGameHUD");
            hud.SetActive(false);
            hud.AddComponent<BarGauge>().enabled = false;
            game.skillGameHUD = hud.AddComponent<SkillGameHUD>();
            game.skillGameHUD.skillGameObject = game;
            game.skillGameHUD.pressIcon = Icon();
            TimeBendingObj bending = machine.AddComponent<TimeBendingObj>();
            bending.linkedSkillGameObj = game;
            bending.depletionPercentageSpeed = 1.0f;
            bending.timeBendingObjAnimator = machine.AddComponent<Animator>();
            bending.timeBendingPercentageParam = new ObjectId("Time bending");
            machine.SetActive(true);
            EngineLoop.RunFrame();
            // The bending is read back as the animator float under the bending parameter id.
            Func<float> bent = () => bending.timeBendingObjAnimator.GetFloat(bending.timeBendingPercentageParam);

            // played: the bending eases toward the fill above the start level
            game.StartGame(null);
            EngineLoop.RunFrame();
            for (int i = 0; i < 10; i++)
            {
                game.SkillGameInteraction();
                EngineLoop.RunFrame();
            }
            float played = bent();
            Assert.InRange(played, 0.05f, 1.0f);
            // Easing lags the fill: with a fill of 0.8 the target is (0.8 - 0.5) / 0.5 = 0.6, and
            // the value read must still be below it.
            Assert.True(played < (game.GetFillPercentage() - 0.5f) / 0.5f);

            // stopped: it depletes at its speed
            game.EndSkillGame();
            Host.RunUntil(() => false, 5);
            // The test expects 0.02 to be removed each frame, so five frames take 0.1 off the
            // played value.
            Assert.Equal(played - 5 * 0.02f, bent(), 2);

            // won: it is pinned at full
            game.StartGame(null);
            // Up to 100 frames of one interaction each until the game is won.
            Assert.True(Host.RunUntil(() => { game.SkillGameInteraction(); return game.IsGameWon(); }, 100));
            EngineLoop.RunFrame();
            // After a win the bending must read exactly 1.0 rather than easing toward it.
            Assert.Equal(1.0f, bent());
        }
    }
}
