/*
 * Drives a brigade's formations end to end by simulating button and axis input and stepping the
 * engine frame by frame. xUnit builds a fresh instance of the class for each test, so the
 * constructor resets the world before every test and Dispose tears it down afterwards. Each test
 * builds a brigade with Host.BuildFormationBrigade, sometimes with a callback that tunes formation
 * data before the brigade starts. It waits for manager.IsFormationReady, then sends input with Tap
 * or Host.Press. It then checks the active formation, hero positions and velocities, published
 * state events, playing sounds and the fail overlay.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Action = Storybook.InputConsts.Action;

namespace Storybook.Tests
{
    public class FormationsTests : IDisposable
    {
        public FormationsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.EndFormationWorld();
            Host.ResetWorld();
        }

        /// <summary>
        /// Holds the action for one frame plus `frames` more, then releases it by pressing with 0.
        /// With the default of 1 the action stays held for two frames, and Tap(Action.Jump, 10)
        /// keeps it held for eleven.
        /// </summary>
        private static void Tap(int action, int frames = 1)
        {
            Host.Press(action);
            EngineLoop.RunFrame();
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.RunFrame();
            }
            Host.Press(action, 0.0f);
        }

        [Fact]
        public void ActivationRequestBecomesTheNewFormationThroughTheInterpolator()
        {
            Brigade brigade = Host.BuildFormationBrigade();
            FormationManager manager = brigade.GetFormationManager();
            // Every test waits for the starting formation to settle before it sends input, so the
            // first request is not made mid-transition.
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Assert.Same(manager.standardFormation, manager.GetActiveFormation());

            Tap(Action.LineActivation);
            Assert.Same(manager.lineFormation, manager.GetActiveFormation());
            // Right after the request the line formation is already active but still
            // interpolating; readiness comes only when the transition ends.
            Assert.True(manager.lineFormation.IsInTransition());
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Assert.False(manager.lineFormation.IsInTransition());
            // The x values are sorted so that xs[0] and xs[2] are the outermost heroes. Their gap
            // of 2.0, compared to one decimal place, means three heroes set one unit apart.
            float[] xs = brigade.CharacterList.Select(c => c.transform.position.x).OrderBy(x => x).ToArray();
            float[] ys = brigade.CharacterList.Select(c => c.transform.position.y).ToArray();
            Assert.Equal(2.0f, xs[2] - xs[0], 1);
            // A spread in height under 0.1 shows the heroes stand side by side rather than
            // stacked.
            Assert.True(ys.Max() - ys.Min() < 0.1f);
        }

        /// <summary>The fail overlay's puppet: a sprite tinted through its material properties.</summary>
        private static GameObject Puppet()
        {
            // Builds the puppet that the fail overlay clones: a sprite, a material-property holder
            // with a single colour entry bound to the shader id "_color", and a TintEffect added
            // after that entry exists.
            GameObject puppet = Host.Prefab("Puppet");
            puppet.AddComponent<SpriteRenderer>();
            MaterialProperties tint = puppet.AddComponent<MaterialProperties>();
            ((System.Collections.Generic.List<MaterialProperties.MaterialProp>)Host.Get(tint, "m_materialPropList")).Add(new MaterialProperties.MaterialProp
            {
                displayName = "Color", propName = "_color", propType = MaterialProperties.PropType.Color, propId = new ObjectId("_color", ObjectId.Usage.Shader),
            });
            puppet.AddComponent<TintEffect>();
            return puppet;
        }

        [Fact]
        public void RefusedRequestKeepsTheFormationWithTheFailOverlayAndSound()
        {
            Brigade brigade = Host.BuildFormationBrigade();
            FormationManager manager = brigade.GetFormationManager();
            // The overlay may show up to four puppets; the refused request below is expected to
            // light three of them.
            FormationFailOverlay overlay = Host.Build<FormationFailOverlay>(o => { o.brigade = brigade; o.puppetPrefab = Puppet(); o.maxPuppetCount = 4; });
            ObjectId failSound = new ObjectId("Formation fail sound event Id", ObjectId.Usage.Animator);
            // The fail sound is registered under the same ObjectId that the test later checks with
            // IsPlaying.
            SoundComponent sound = Host.Build<SoundComponent>(c => c.soundEventList = new System.Collections.Generic.List<SoundEventItem>
            {
                new SoundEventItem { id = failSound, soundEvent = new SoundEvent { eventName = "event:/Brigade/FormationFail", parameterList = new System.Collections.Generic.List<SoundEventParameter>() } },
            });
            Host.Build<FormationFailAudioInput>(a => { Host.Set(a, "brigade", brigade); Host.Set(a, "soundComponent", sound); });
            int fails = 0;
            manager.formationFailEvent.AddListener(() => fails++);
            // The ceiling spans y 2.3 to 2.7. A column of heroes one unit apart, with its base
            // centred at 0.5, would put its top hero at 2.5, inside the ceiling, so the column
            // request must fail for physical reasons.
            Host.BuildGround(new Vector2(0.0f, 2.5f), new Vector2(6.0f, 0.4f), "Ceiling");
            Assert.True(Host.RunUntil(manager.IsFormationReady));

            Tap(Action.ColumnActivation);
            // After the refusal the standard formation is still the active one, and the failure is
            // reported once through formationFailEvent.
            Assert.Same(manager.standardFormation, manager.GetActiveFormation());
            Assert.Equal(1, fails);
            Assert.Equal(FailedFormationReason.PHYSICAL, manager.columnFormation.GetFailedFormationReason());
            Assert.True(sound.IsPlaying(failSound));
            Assert.True(overlay.enabled);
            Assert.Equal(3, overlay.GetComponentsInChildren<SpriteRenderer>().Count(r => r.enabled));
            // Allows up to 100 frames for the overlay to hide itself; all puppet sprites must be
            // disabled afterwards.
            Assert.True(Host.RunUntil(() => !overlay.enabled, 100));
            Assert.Equal(0, overlay.GetComponentsInChildren<SpriteRenderer>().Count(r => r.enabled));

            // The line formation keeps the heroes at ground height under the ceiling, so it is
            // accepted and the fail count stays at 1.
            Tap(Action.LineActivation);
            Assert.Same(manager.lineFormation, manager.GetActiveFormation());
            Assert.Equal(1, fails);
        }

        [Fact]
        public void StandardFormationRunsJumpsAndDoubleJumpsOnce()
        {
            // Sets jump speed 8 and exactly one double jump before the brigade starts, so the
            // tuned values are in place when the formation begins.
            Brigade brigade = Host.BuildFormationBrigade(3, m =>
            {
                m.standardFormation.standardController.jumpLogic.jumpSpeed = 8.0f;
                m.standardFormation.standardController.jumpLogic.doubleJumpAvailable = 1;
            });
            FormationManager manager = brigade.GetFormationManager();
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            float startX = brigade.CharacterList.Average(c => c.transform.position.x);

            Host.Press(Action.Horizontal, 1.0f);
            // The predicate is never true, so this call only lets ten frames pass while right is
            // held.
            Host.RunUntil(() => false, 10);
            // The stand-in solves no joints, so only the grounded base is pushed.
            Assert.All(brigade.CharacterList.Where(c => c.IsOnGround), c => Assert.True(c.RigidBody.velocity.x > 1.0f));
            Assert.True(brigade.CharacterList.Where(c => c.IsOnGround).Average(c => c.transform.position.x) > startX + 0.1f);
            Host.Press(Action.Horizontal, 0.0f);

            SoundComponent sound = brigade.GetComponent<SoundComponent>();
            Assert.False(sound.IsPlaying(new ObjectId("Jump", ObjectId.Usage.Animator)));
            // Jump is held for eleven frames. Every hero must leave with the tuned vertical speed
            // of 8, and the jump sound must start.
            Tap(Action.Jump, 10);
            Assert.All(brigade.CharacterList, c => Assert.Equal(8.0f, c.RigidBody.velocity.y, 1));
            Assert.True(sound.IsPlaying(new ObjectId("Jump", ObjectId.Usage.Animator)));
            Host.RunUntil(() => false, 2);
            // After two more frames the formation is airborne, which makes the next press a double
            // jump.
            Assert.False(manager.standardFormation.IsFormationOnGround());
            foreach (Character c in brigade.CharacterList)
            {
                // Velocities are zeroed so the next check sees only the impulse from the double
                // jump, not the speed left over from the first jump.
                c.RigidBody.velocity = Vector2.zero;
            }
            Tap(Action.Jump);
            Assert.All(brigade.CharacterList, c => Assert.Equal(8.0f, c.RigidBody.velocity.y, 1));
            Assert.True(sound.IsPlaying(new ObjectId("Double jump", ObjectId.Usage.Animator)));
            Host.RunUntil(() => false, 12);
            foreach (Character c in brigade.CharacterList)
            {
                c.RigidBody.velocity = Vector2.zero;
            }
            // The single double jump is used up, so a third press in the air must leave the zeroed
            // vertical speed at 0.
            Tap(Action.Jump);
            Assert.All(brigade.CharacterList, c => Assert.Equal(0.0f, c.RigidBody.velocity.y, 1));
        }

        [Fact]
        public void BrokenFormationWhoseFallbackIsBlockedBecomesTheFailFormationUntilItFits()
        {
            // A fail formation must last at least 0.2 seconds before it can hand back control.
            Brigade brigade = Host.BuildFormationBrigade(3, m => m.failFormation.failMinDuration = 0.2f);
            FormationManager manager = brigade.GetFormationManager();
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            // The block sits in space the standard shape needs, so a fallback to the standard
            // formation is refused while the block's collider is enabled.
            BoxCollider2D block = Host.BuildGround(new Vector2(0.0f, 2.0f), new Vector2(0.4f, 0.4f), "Block");

            // The top hero knocked down beside the base: the shape is broken.
            Character top = manager.standardFormation.GetCharacterInSlot(2);
            // Moves the body directly to x 2.5 on the ground; up to 60 frames are allowed for the
            // manager to notice the broken shape.
            top.RigidBody.transform.position = new Vector3(2.5f, 0.0f, 0.0f);
            Assert.True(Host.RunUntil(() => manager.GetActiveFormation() != manager.standardFormation, 60));
            Assert.Same(manager.failFormation, manager.GetActiveFormation());
            Assert.True(manager.standardFormation.IsFallbackFormationFailed());
            // The fail formation records the standard formation as the one to return to.
            Assert.Equal(StandardFormation.STANDARD_FORMATION_ID, manager.failFormation.fallbackFormation);
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Assert.False(manager.failFormation.NeedReset());

            // While the way back is blocked the fail formation stays; once clear, it goes back.
            Host.RunUntil(() => false, 20);
            Assert.Same(manager.failFormation, manager.GetActiveFormation());
            block.enabled = false;
            // With the block's collider disabled the way back is clear, and the standard formation
            // must return within 30 frames.
            Assert.True(Host.RunUntil(() => manager.GetActiveFormation() == manager.standardFormation, 30));
        }

        /// <summary>A jump lifts every hero; holding right then drives the base hero right (the stand-in solves no joints).</summary>
        private static void AssertJumpsAndRuns(Brigade brigade)
        {
            Tap(Action.Jump);
            // The expected speed of 6 matches the jumpSpeed that each caller sets on its
            // formation's jump logic.
            Assert.All(brigade.CharacterList, c => Assert.Equal(6.0f, c.RigidBody.velocity.y, 1));
            // Slot 0 of the active formation is the base hero, the one whose horizontal speed and
            // travel are checked.
            Character baseHero = brigade.GetFormationManager().GetActiveFormation().GetCharacterInSlot(0);
            float startX = baseHero.transform.position.x;
            Host.Press(Action.Horizontal, 1.0f);
            Host.RunUntil(() => false, 10);
            Host.Press(Action.Horizontal, 0.0f);
            // After ten frames with right held and then released, the base must still move right
            // faster than 1 unit per second and have covered more than 0.1 units.
            Assert.True(baseHero.RigidBody.velocity.x > 1.0f);
            Assert.True(baseHero.transform.position.x > startX + 0.1f);
        }

        [Fact]
        public void LineFormationPutsTheHeroesSideBySideAndJumpsAndRuns()
        {
            Brigade brigade = Host.BuildFormationBrigade(3, m => m.lineFormation.lineController.jumpLogic.jumpSpeed = 6.0f);
            FormationManager manager = brigade.GetFormationManager();
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Tap(Action.LineActivation);
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Assert.Same(manager.lineFormation, manager.GetActiveFormation());
            // In a line every hero stands on the ground, which the shared jump check then relies
            // on.
            Assert.All(brigade.CharacterList, c => Assert.True(c.IsOnGround));
            AssertJumpsAndRuns(brigade);
        }

        [Fact]
        public void LineFormationOfASingleHeroGivesItARealPosition()
        {
            Brigade brigade = Host.BuildFormationBrigade(1);
            FormationManager manager = brigade.GetFormationManager();
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Tap(Action.LineActivation);
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Assert.Same(manager.lineFormation, manager.GetActiveFormation());
            // With a single hero, the line layout must still give that hero a real number for x
            // once the transition finishes.
            Assert.False(float.IsNaN(brigade.CharacterList[0].transform.position.x));
        }

        [Fact]
        public void ColumnFormationStacksTheHeroesAndJumpsAndRuns()
        {
            Brigade brigade = Host.BuildFormationBrigade(3, m => m.columnFormation.columnController.jumpLogic.jumpSpeed = 6.0f);
            FormationManager manager = brigade.GetFormationManager();
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Tap(Action.ColumnActivation);
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Assert.Same(manager.columnFormation, manager.GetActiveFormation());
            float[] ys = brigade.CharacterList.Select(c => c.transform.position.y).OrderBy(y => y).ToArray();
            // The sorted heights of the top and bottom heroes differ by 2.0, that is, three heroes
            // stacked one unit apart.
            Assert.Equal(2.0f, ys[2] - ys[0], 1);
            AssertJumpsAndRuns(brigade);
        }

        [Fact]
        public void TeleportMovesTheFormationThroughTriggersUpToAWallOrShowsTheFailOverlay()
        {
            Brigade brigade = Host.BuildFormationBrigade(3, m =>
            {
                // Teleports move four units and stop at ground-layer colliders (mask 1 << 8).
                // Triggers on layer 10 are fired along the path. Objects on layer 11 are the ones
                // the landing spot must not overlap.
                TeleportLogic t = m.standardFormation.standardController.teleportLogic;
                t.teleportDistance = 4.0f;
                t.distanceThreshold = 0.5f;
                t.stopLayer = 1 << Host.GroundLayer;
                t.triggerLayer = 1 << 10;
                t.notOverlapObjectsLayer = 1 << 11;
            });
            FormationManager manager = brigade.GetFormationManager();
            FormationFailOverlay overlay = Host.Build<FormationFailOverlay>(o => { o.brigade = brigade; o.puppetPrefab = Puppet(); o.maxPuppetCount = 4; });
            System.Collections.Generic.List<TeleportLogic.TeleportState> events = new System.Collections.Generic.List<TeleportLogic.TeleportState>();
            // Every state the teleport publishes is recorded in order so the exact sequence can be
            // checked.
            manager.standardFormation.standardController.teleportLogic.SubscribeToTeleportEvent(events.Add);
            // On the way, a hidden trigger that opens a door; at the landing spot, a one-way platform.
            Storybook.Triggers.HiddenTrigger hidden = Host.Build<Storybook.Triggers.HiddenTrigger>(h =>
            {
                // Layer 10 matches triggerLayer, and the trigger at x 2 lies between the start at
                // x 0 and the landing at x 4.
                h.gameObject.layer = 10;
                h.transform.position = new Vector3(2.0f, 1.0f, 0.0f);
                BoxCollider2D box = h.gameObject.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                h.collider2d = box;
                h.collisionMask = 1 << Host.BrigadeLayer;
                AnimationTriggerOnTriggerEvent door = h.gameObject.AddComponent<AnimationTriggerOnTriggerEvent>();
                door.triggerOnEnterEvent = "Open";
                h.gameObject.AddComponent<Animator>();
                h.listeners = new System.Collections.Generic.List<Storybook.Triggers.Base.TriggerListener> { door };
            }, "HiddenDoorTrigger");
            // The platform is centred on the landing spot at x 4. Layer 11 together with
            // OneWayBody makes it the object the teleport must not overlap.
            BoxCollider2D platform = Host.BuildGround(new Vector2(4.0f, 1.0f), new Vector2(1.0f, 0.2f), "OneWayPlatform");
            platform.gameObject.layer = 11;
            platform.gameObject.AddComponent<OneWayBody>();
            Assert.True(Host.RunUntil(manager.IsFormationReady));

            Host.Press(Action.TeleportButton);
            Tap(Action.TeleportHorizontal);
            Host.Press(Action.TeleportButton, 0.0f);
            // A successful teleport publishes exactly PRE_TELEPORT and then POST_TELEPORT. The
            // formation lands four units along at x 4, fires the door trigger's "Open" and turns
            // the platform into a trigger.
            Assert.Equal(new[] { TeleportLogic.TeleportState.PRE_TELEPORT, TeleportLogic.TeleportState.POST_TELEPORT }, events);
            Assert.Equal(4.0f, manager.standardFormation.GetFormationPosition().x, 1);
            Assert.True(hidden.GetComponent<Animator>().GetTrigger(Animator.StringToHash("Open")));
            Assert.True(platform.isTrigger);
            EngineLoop.RunFrame();

            // A wall right beside the formation leaves no room: nothing moves, the fail overlay shows.
            Host.BuildGround(new Vector2(5.6f, 1.0f), new Vector2(0.4f, 3.0f), "Wall");
            Host.Press(Action.TeleportButton);
            Tap(Action.TeleportHorizontal);
            Host.Press(Action.TeleportButton, 0.0f);
            // The refused teleport publishes no new state, leaves the formation at x 4 and shows
            // the fail overlay instead.
            Assert.Equal(2, events.Count);
            Assert.Equal(4.0f, manager.standardFormation.GetFormationPosition().x, 1);
            Assert.True(overlay.enabled);
        }

        [Fact]
        public void TestudoShieldsAndBlocksMotionThenDropsItsBombOnExit()
        {
            // maxDuration of 5 seconds keeps the testudo from timing out during the frames this
            // test runs.
            Brigade brigade = Host.BuildFormationBrigade(3, m => m.standardFormation.standardController.testudoLogic.maxDuration = 5.0f);
            FormationManager manager = brigade.GetFormationManager();
            TestudoLogic testudo = manager.standardFormation.standardController.testudoLogic;
            foreach (Character hero in brigade.CharacterList)
            {
                // Each hero gets one protection module carrying the testudo's id, so turning the
                // shield on and off can be seen through moduleEnabled.
                hero.parryModule.protectionModuleList = new[] { new ProtectionModule { protectionModuleId = testudo.protectionModuleId } };
            }
            System.Collections.Generic.List<TestudoLogic.TestudoState> events = new System.Collections.Generic.List<TestudoLogic.TestudoState>();
            testudo.SubscribeToTestudoStateEvent(events.Add);
            Assert.True(Host.RunUntil(manager.IsFormationReady));

            // Down is held together with the testudo button; after three frames only the
            // PROTECTION state has been published.
            Host.Press(Action.Vertical, -1.0f);
            Host.Press(Action.TestudoButton);
            Host.RunUntil(() => false, 3);
            Assert.Equal(new[] { TestudoLogic.TestudoState.PROTECTION }, events);
            Assert.True(brigade.IsTestudo);
            Assert.All(brigade.CharacterList, h => Assert.True(h.parryModule.protectionModuleList[0].moduleEnabled));
            Host.Press(Action.Vertical, 0.0f);
            Host.Press(Action.Horizontal, 1.0f);
            Host.RunUntil(() => false, 5);
            // While in testudo, holding right must leave every hero with no horizontal speed at
            // all.
            Assert.All(brigade.CharacterList, h => Assert.Equal(0.0f, h.RigidBody.velocity.x));

            // Released: the shield stays until the animator reports the testudo terminated.
            Host.Press(Action.TestudoButton, 0.0f);
            Host.RunUntil(() => false, 3);
            // Three frames after the button is released the brigade is still in testudo, because
            // exiting waits on animator flags rather than on input.
            Assert.True(brigade.IsTestudo);
            foreach (Character hero in brigade.CharacterList)
            {
                // Setting the exiting flag on every animator moves the testudo to ATTACK, which
                // drops the bomb.
                hero.Animator.SetBool("Is Testudo Exiting bool", true);
            }
            Host.RunUntil(() => false, 2);
            Assert.Equal(new[] { TestudoLogic.TestudoState.PROTECTION, TestudoLogic.TestudoState.ATTACK }, events);
            // Single requires exactly one ExplosionEffect under the effect system, active or not.
            // That one must be active and centred on the heroes' mean x to two decimals.
            ExplosionEffect bomb = EffectSystem.Instance.GetComponentsInChildren<ExplosionEffect>(true).Single();
            Assert.True(bomb.gameObject.activeSelf);
            Assert.Equal(brigade.CharacterList.Average(h => h.transform.position.x), bomb.transform.position.x, 2);
            foreach (Character hero in brigade.CharacterList)
            {
                // The terminated flag ends the testudo and turns the shields off. Right is still
                // held, so at least one hero speeds up to the right again.
                hero.Animator.SetBool("Is Testudo Terminated bool", true);
            }
            Host.RunUntil(() => false, 3);
            Assert.False(brigade.IsTestudo);
            Assert.All(brigade.CharacterList, h => Assert.False(h.parryModule.protectionModuleList[0].moduleEnabled));
            Assert.Contains(brigade.CharacterList, h => h.RigidBody.velocity.x > 1.0f);
        }

        [Fact]
        public void StuckSolverMovesAHeroCaughtUnderALedgeBesideIt()
        {
            // resetAfterTime is 5 seconds, so the formation does not reset itself within the
            // twenty frames this test runs.
            Brigade brigade = Host.BuildFormationBrigade(3, m => m.standardFormation.resetAfterTime = 5.0f);
            FormationManager manager = brigade.GetFormationManager();
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            // The step spans x -4.0 to 0.3 and y 0 to 1.5. The slab spans x 0.6 to 2.4 and y 1.42
            // to 1.58.
            Host.BuildGround(new Vector2(-1.85f, 0.75f), new Vector2(4.3f, 1.5f), "Step");
            Host.BuildGround(new Vector2(1.5f, 1.5f), new Vector2(1.8f, 0.16f), "Slab");
            StandardFormation standard = manager.standardFormation;
            // Slots 0 and 2 are placed on top of the step, while slot 1 sits at x 1.0 under the
            // slab, with the top of its body at y 1.1.
            standard.GetCharacterInSlot(0).RigidBody.transform.position = new Vector3(-0.5f, 1.55f, 0.0f);
            standard.GetCharacterInSlot(2).RigidBody.transform.position = new Vector3(-1.5f, 1.55f, 0.0f);
            Character caught = standard.GetCharacterInSlot(1);
            caught.RigidBody.transform.position = new Vector3(1.0f, 0.6f, 0.0f);

            Host.RunUntil(() => false, 10);
            // The caught hero stays at x 1.0 for the first ten frames and is moved 0.2 left, to
            // 0.8, within the next ten.
            Assert.Equal(1.0f, caught.RigidBody.position.x, 2);
            Host.RunUntil(() => false, 10);
            Assert.Equal(0.8f, caught.RigidBody.position.x, 2);
        }
    }
}
