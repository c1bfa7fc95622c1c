/*
 * Exercises the level's platform components inside a simulated engine host. Each test builds
 * GameObjects with colliders, rigidbodies or PlayMaker state machines by hand. It then drives them
 * with explicit 2D trigger contacts, frame steps and checkpoint activate or respawn calls. Finally
 * it asserts on collider trigger flags, object activity, transforms and FSM variables. The Box,
 * Owner, PlatformFsm, AudioAt and At helpers keep the setups short. The nested LateRegistrar
 * listener probes registration on the last-update loop while that loop is running.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    /// <summary>
    /// xUnit creates a fresh instance for every test method and disposes it afterwards, so the
    /// constructor and Dispose call Host.ResetWorld before and after each test.
    /// </summary>
    public class PlatformsTests : IDisposable
    {
        public PlatformsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>
        /// Builds a named object that holds one BoxCollider2D of the given size and trigger flag.
        /// Because SetParent is called with worldPositionStays false, position is a local offset
        /// from parent, which lets child trigger zones be placed relative to their platform; with a
        /// null parent it is a world position.
        /// </summary>
        private static BoxCollider2D Box(string name, Vector3 position, Vector2 size, bool trigger, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>
        /// Gives an action target set to UseOwner, so the action acts on the GameObject whose FSM
        /// runs it.
        /// </summary>
        private static FsmOwnerDefault Owner()
        {
            return new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.UseOwner };
        }

        /// <summary>
        /// Geometry: the solid platform is 4x1 at the origin, covering y -0.5 to 0.5. Its child
        /// trigger Top is centred at local y 0.25 with height 0.5, so it covers y 0 to 0.5. The 6x6
        /// Area surrounds both, and the feet start at y -2, under the platform.
        /// </summary>
        [Fact]
        public void OneWayPlatformLetsTheFormationThroughFromBelowOnly()
        {
            BoxCollider2D platform = Box("Platform", Vector3.zero, new Vector2(4, 1), false);
            platform.gameObject.AddComponent<OneWayBody>();
            BoxCollider2D top = Box("Top", new Vector3(0, 0.25f, 0), new Vector2(4, 0.5f), true, platform.transform);
            OneWayTrigger oneWay = top.gameObject.AddComponent<OneWayTrigger>();
            BoxCollider2D area = Box("Area", Vector3.zero, new Vector2(6, 6), true);
            area.gameObject.AddComponent<OneWayActivator>().oneWayTrigger = oneWay;
            BoxCollider2D feet = Box("Feet", new Vector3(0, -2, 0), new Vector2(1, 1), false);
            // Top is expected to start switched off and to be shown only while something is inside
            // Area.
            Assert.False(top.gameObject.activeSelf);

            // Pass from below: entering Area shows Top, entering Top then turns the platform into
            // a trigger so the feet pass through, and leaving Top makes it solid again.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, feet);
            Assert.True(top.gameObject.activeSelf);
            EngineLoop.RunFrame();
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, top, feet);
            EngineLoop.RunFrame();
            Assert.True(platform.isTrigger);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, top, feet);
            Assert.False(platform.isTrigger);

            // Pass from above: with the feet moved to y 1, entering Top must leave the platform
            // solid, and leaving Area hides Top again.
            feet.transform.position = new Vector3(0, 1, 0);
            Physics2DHost.SendTrigger(ContactPhase2D.Stay, area, feet);
            EngineLoop.RunFrame();
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, top, feet);
            EngineLoop.RunFrame();
            Assert.False(platform.isTrigger);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, area, feet);
            Assert.False(top.gameObject.activeSelf);
        }

        [Fact]
        public void OneWayTriggerDownDropsTheFormationThroughWhenItJumpsDownStandingOnIt()
        {
            // The loading boot and standing brigade provide the BrigadeInputManager singleton that
            // is read on the next line.
            CoreFlowTests.BuildLoadingBoot();
            Host.StandingBrigade();
            BrigadeInputManager input = BrigadeInputManager.Instance;
            BoxCollider2D platform = Box("Platform", Vector3.zero, new Vector2(4, 1), false);
            platform.gameObject.AddComponent<OneWayBody>();
            // Above sits at local y 0.75 with height 0.5, so it covers y 0.5 to 1.0, which
            // overlaps the lower half of the 1x1 feet box centred at y 1.
            BoxCollider2D above = Box("Above", new Vector3(0, 0.75f, 0), new Vector2(4, 0.5f), true, platform.transform);
            above.gameObject.AddComponent<OneWayTriggerDown>();
            BoxCollider2D feet = Box("Feet", new Vector3(0, 1, 0), new Vector2(1, 1), false);
            EngineLoop.RunFrame();

            // Pressing jump-down alone keeps the platform solid. Only once the feet are also
            // inside Above does the platform become a trigger, so the formation drops through.
            input.JumpDown = true;
            EngineLoop.RunFrame();
            Assert.False(platform.isTrigger);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, above, feet);
            EngineLoop.RunFrame();
            Assert.True(platform.isTrigger);
        }

        [Fact]
        public void PlatformFollowerCarriesTheFormationStandingOnItUpward()
        {
            // The lift is a trigger box on a rigidbody with gravity off, moving up at 2 units per
            // second. PlatformFollower is looked up by its full name in the assembly that defines
            // Character and is added through the Type overload of AddComponent.
            Host.BootLevelSystems();
            CoreFlowTests.BuildLoadingBoot();
            Character hero = Host.Build<Character>(c => c.charaRigidBody = c.gameObject.AddComponent<Rigidbody2D>(), "Hero");
            hero.transform.position = new Vector3(0, 1, 0);
            Collider2D formation = Host.StandingBrigade(hero);
            BoxCollider2D platform = Box("Lift", Vector3.zero, new Vector2(4, 1), true);
            Rigidbody2D lift = platform.gameObject.AddComponent<Rigidbody2D>();
            lift.gravityScale = 0;
            lift.velocity = new Vector2(0, 2);
            platform.gameObject.AddComponent(typeof(Character).Assembly.GetType("Storybook.PlatformFollower"));
            EngineLoop.RunFrame();

            // After the formation touches the lift and its own velocity is zeroed, three frames
            // must bring the hero's upward speed to the lift's 2, checked to one decimal place.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, platform, formation);
            EngineLoop.RunFrame();
            hero.RigidBody.velocity = Vector2.zero; // the contact stops the fall, as the engine would
            EngineLoop.RunFrames(3);
            Assert.Equal(2f, hero.RigidBody.velocity.y, 1);
            // After the formation leaves the lift, three more frames must bring the hero's
            // vertical speed below 1.5, which shows the carrying has stopped.
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, platform, formation);
            EngineLoop.RunFrames(3);
            Assert.True(hero.RigidBody.velocity.y < 1.5f);
        }

        [Fact]
        public void FragilePlatformShakesWhenTouchedAndPlatformTriggerMakesItPassable()
        {
            // The fragile platform's FSM has only Idle, with a SHAKE transition to Shaking, so the
            // active state name shows whether a shake was triggered.
            BoxCollider2D body = Box("Fragile", Vector3.zero, new Vector2(4, 1), false);
            PlayMakerFSM fsm = body.gameObject.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle").AddTransition("SHAKE", "Shaking");
            fsm.Fsm.AddState("Shaking");
            FragileBehavior fragile = body.gameObject.AddComponent<FragileBehavior>();
            fragile.FSM = fsm;
            fragile.Collider = body;
            BoxCollider2D occluder = Box("Occluder", Vector3.zero, new Vector2(6, 3), true);
            occluder.gameObject.AddComponent<PlatformTrigger>().platformBehavior = fragile;
            BoxCollider2D feet = Box("Feet", new Vector3(0, 1, 0), new Vector2(1, 1), false);
            EngineLoop.RunFrame();

            // With the feet inside the occluder, ManageTrigger(false) is expected to leave the
            // body a trigger. Touching the body then moves the FSM to Shaking, and leaving the
            // occluder makes the body solid again.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, occluder, feet);
            fragile.ManageTrigger(false);
            Assert.True(body.isTrigger);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, body, feet);
            Assert.Equal("Shaking", fsm.ActiveStateName);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, occluder, feet);
            Assert.False(body.isTrigger);
        }

        /// <summary>
        /// Adds a PlayMakerFSM and registers each given variable on it, so that actions and
        /// behaviours can find the variables by name.
        /// </summary>
        private static PlayMakerFSM PlatformFsm(GameObject go, params NamedVariable[] variables)
        {
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            foreach (NamedVariable v in variables)
            {
                fsm.Fsm.Variables.AddVariable(v);
            }
            return fsm;
        }

        [Fact]
        public void MagicPlatformRestoresItsVisibilityOnlyWhileActivateMagicEventObserverKeepsItObserved()
        {
            // The object stays inactive until its FSM, variables, states and behaviour are all in
            // place, so SetActive(true) wakes everything up with the full setup present.
            Host.BootLevelSystems();
            GameObject go = new GameObject("Magic");
            go.SetActive(false);
            go.AddComponent<BoxCollider2D>();
            PlayMakerFSM fsm = PlatformFsm(go, new FsmBool("IsTriggered") { Value = true }, new FsmBool("Loop"), new FsmBool("m_visible") { Value = true },
                new FsmBool("m_active"), new FsmBool("m_forceVarValue"), new FsmBool("m_forceVisibleVar"), new FsmBool("m_forceActiveVar"));
            fsm.Fsm.AddState("Idle").AddTransition("OFF", "Unobserved").AddTransition("ON", "Observed");
            fsm.Fsm.AddState("Unobserved", new ActivateMagicEventObserver { magicGameObject = Owner(), activateEventObserver = false }).AddTransition("FINISHED", "Idle");
            fsm.Fsm.AddState("Observed", new ActivateMagicEventObserver { magicGameObject = Owner(), activateEventObserver = true }).AddTransition("FINISHED", "Idle");
            fsm.Fsm.AddState("START");
            fsm.Fsm.AddState("INIT_VAR");
            MagicBehavior magic = go.AddComponent<MagicBehavior>();
            magic.GameObserver = new GameEventObserver { subscribeToCheckPointActivation = true, subscribeToCheckPointRespawn = true };
            go.SetActive(true);
            EngineLoop.RunFrame();

            // First round: OFF passes through Unobserved, whose action turns observation off, and
            // FINISHED returns to Idle. The following checkpoint and respawn must then leave the
            // FSM in Idle.
            fsm.SendEvent("OFF");
            Host.ActivateCheckpoint("Checkpoint1");
            Host.RespawnAtCheckpoint();
            Assert.Equal("Idle", fsm.ActiveStateName);

            // Second round: ON turns observation on through Observed. Checkpoint2 is activated
            // while m_visible is still true, and it is cleared afterwards. Respawn is therefore
            // expected to jump to START and set both force flags so that visibility is restored.
            fsm.SendEvent("ON");
            Host.ActivateCheckpoint("Checkpoint2");
            fsm.FsmVariables.GetFsmBool("m_visible").Value = false;
            Host.RespawnAtCheckpoint();
            Assert.Equal("START", fsm.ActiveStateName);
            Assert.True(fsm.FsmVariables.GetFsmBool("m_forceVarValue").Value);
            Assert.True(fsm.FsmVariables.GetFsmBool("m_forceVisibleVar").Value);
        }

        [Fact]
        public void LinearPlatformRestoresItsPathStateAndPositionAtTheCheckpoint()
        {
            Host.BootLevelSystems();
            GameObject go = new GameObject("Linear");
            go.SetActive(false);
            PlayMakerFSM fsm = PlatformFsm(go, new FsmBool("IsTriggered") { Value = true }, new FsmBool("m_started") { Value = true },
                new FsmBool("m_restorable") { Value = true }, new FsmBool("m_active") { Value = true }, new FsmInt("m_checkpointIntIndex") { Value = 2 },
                new FsmInt("Z0_m_currentCheckpointIndex"), new FsmInt("m_step") { Value = 1 }, new FsmInt("m_storeInternalState") { Value = 3 },
                new FsmFloat("m_storeStateDeltaTime") { Value = 0.5f }, new FsmFloat("Z0_m_storeDistance") { Value = 4 },
                new FsmVector2("Z0_m_storeDirection") { Value = Vector2.right }, new FsmBool("m_forceVarValue"), new FsmInt("m_forceCheckpointIntIndexVar"),
                new FsmInt("m_forceStepVar"), new FsmInt("m_forceInternalStateVar"), new FsmFloat("m_forceStateDeltaTimeVar"),
                new FsmFloat("Z0_m_forceDistance"), new FsmVector2("Z0_m_forceDirection"));
            // With RestartOnEnable off, enabling the object keeps the FSM in its first state,
            // Moving, instead of restarting it.
            fsm.Fsm.RestartOnEnable = false;
            fsm.Fsm.AddState("Moving").AddTransition("OFF", "Unobserved");
            fsm.Fsm.AddState("Unobserved", new ActivateLinearEventObserver { linearPatternGameObject = Owner(), activateEventObserver = false });
            fsm.Fsm.AddState("RESTORE");
            fsm.Fsm.AddState("DISABLE_MANAGEMENT");
            fsm.Fsm.AddState("ENABLE_MANAGEMENT");
            go.AddComponent<LinearPatternBehavior>().GameObserver = new GameEventObserver { subscribeToCheckPointActivation = true, subscribeToCheckPointRespawn = true };
            // Position (5,1) and checkpoint index 2 are the values current when Checkpoint1 is
            // activated. They are changed to (9,1) and 3 before the respawn.
            go.transform.localPosition = new Vector3(5, 1, 0);
            go.SetActive(true);
            EngineLoop.RunFrame();

            Host.ActivateCheckpoint("Checkpoint1");
            go.transform.localPosition = new Vector3(9, 1, 0);
            fsm.FsmVariables.GetFsmInt("m_checkpointIntIndex").Value = 3;
            Host.RespawnAtCheckpoint();
            // Respawn must enter RESTORE and put back (5,1). It must copy the saved index 2 into
            // both the force and the current index variables, and write the stored distance 4 and
            // direction right into the force variables.
            Assert.Equal("RESTORE", fsm.ActiveStateName);
            Assert.Equal(new Vector3(5, 1, 0), go.transform.localPosition);
            Assert.Equal(2, fsm.FsmVariables.GetFsmInt("m_forceCheckpointIntIndexVar").Value);
            Assert.Equal(2, fsm.FsmVariables.GetFsmInt("Z0_m_currentCheckpointIndex").Value);
            Assert.Equal(4f, fsm.FsmVariables.GetFsmFloat("Z0_m_forceDistance").Value);
            Assert.Equal(Vector2.right, fsm.FsmVariables.GetFsmVector2("Z0_m_forceDirection").Value);

            // Once OFF has switched the observer off, a respawn leaves the moved position (9,1)
            // untouched.
            fsm.SetState("Moving");
            fsm.SendEvent("OFF");
            go.transform.localPosition = new Vector3(9, 1, 0);
            Host.RespawnAtCheckpoint();
            Assert.Equal(new Vector3(9, 1, 0), go.transform.localPosition);
        }

        [Fact]
        public void RotatingPlatformIsRestoredOnRespawnOnlyWhileActivateRotateEventObserverKeepsItObserved()
        {
            Host.BootLevelSystems();
            GameObject go = new GameObject("Wheel");
            go.SetActive(false);
            PlayMakerFSM fsm = PlatformFsm(go, new FsmBool("IsTriggered") { Value = true });
            fsm.Fsm.RestartOnEnable = false;
            fsm.Fsm.AddState("Turning").AddTransition("OFF", "Unobserved").AddTransition("ON", "Observed");
            fsm.Fsm.AddState("Unobserved", new ActivateRotateEventObserver { rotateGameObject = Owner(), activateEventObserver = false }).AddTransition("FINISHED", "Turning");
            fsm.Fsm.AddState("Observed", new ActivateRotateEventObserver { rotateGameObject = Owner(), activateEventObserver = true }).AddTransition("FINISHED", "Turning");
            fsm.Fsm.AddState("RESTORE");
            // This behaviour subscribes only to respawn, so no checkpoint is activated in this
            // test; the 30 degree rotation set before enabling is the value a respawn restores.
            go.AddComponent<RotateBehavior>().GameObserver = new GameEventObserver { subscribeToCheckPointRespawn = true };
            go.transform.localRotation = Quaternion.Euler(0, 0, 30);
            go.SetActive(true);
            EngineLoop.RunFrame();

            // While observation is off, respawn keeps the 90 degree turn. After ON switches it
            // back on, respawn restores 30 degrees and enters RESTORE.
            fsm.SendEvent("OFF");
            go.transform.localRotation = Quaternion.Euler(0, 0, 90);
            Host.RespawnAtCheckpoint();
            Assert.Equal(90f, go.transform.localRotation.eulerAngles.z, 3);

            fsm.SendEvent("ON");
            Host.RespawnAtCheckpoint();
            Assert.Equal(30f, go.transform.localRotation.eulerAngles.z, 3);
            Assert.Equal("RESTORE", fsm.ActiveStateName);
        }

        [Fact]
        public void BumperSwitchedOffComesBackOnRespawnUnlessACheckpointSavedIt()
        {
            Host.BootLevelSystems();
            Bumper bumper = Host.Build<Bumper>(b =>
            {
                b.ColliderObject = b.gameObject.AddComponent<Collider>();
                b.gameEventObserver.subscribeToCheckPointActivation = true;
                b.gameEventObserver.subscribeToCheckPointRespawn = true;
            });
            EngineLoop.RunFrame();

            // Switched off with no checkpoint since, the bumper gets its collider back on respawn.
            bumper.DeactivateBumper();
            Host.RespawnAtCheckpoint();
            Assert.True(bumper.ColliderObject.enabled);

            // Switched off and then checkpointed, the saved off state wins, even though the bumper
            // was switched back on before the respawn.
            bumper.DeactivateBumper();
            Host.ActivateCheckpoint("Checkpoint1");
            bumper.ActivateBumper();
            Host.RespawnAtCheckpoint();
            Assert.False(bumper.ColliderObject.enabled);
        }

        [Fact]
        public void CullingGroupShowsItsObjectsOnlyWhileSomethingIsInside()
        {
            Host.BootLevelSystems();
            GameObject scenery = new GameObject("Scenery");
            BoxCollider2D camera = Box("CameraArea", Vector3.zero, Vector2.one, true);
            // The group's own trigger collider on a rigidbody is what the camera area's contacts
            // hit, and its listed scenery is expected to be hidden after the first frame.
            GameObjectCullingGroup group = Host.Build<GameObjectCullingGroup>(g =>
            {
                g.gameObject.AddComponent<Rigidbody2D>();
                g.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                Host.Set(g, "gameObjectGroupList", new List<GameObject> { scenery });
            });
            EngineLoop.RunFrame();
            Assert.False(scenery.activeSelf);

            // Entering shows the scenery and exiting hides it again.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, group.GetComponent<BoxCollider2D>(), camera);
            Assert.True(scenery.activeSelf);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, group.GetComponent<BoxCollider2D>(), camera);
            Assert.False(scenery.activeSelf);
        }

        /// <summary>A listener that, on its first last-frame update, registers one more object.</summary>
        private class LateRegistrar : MonoBehaviour, ILastUpdateListener
        {
            /// <summary>
            /// Counts LastFrameUpdate calls across both registrations. The test expects 3 after two
            /// frames: one in the first frame, then one for each of the two registrations in the
            /// second.
            /// </summary>
            public int calls;

            /// <summary>
            /// Registers in Start so that it joins the last-update loop during the first frame.
            /// </summary>
            private void Start()
            {
                LastUpdateObserver.Instance.Register(gameObject, this);
            }

            public void LastFrameUpdate()
            {
                // The post-increment compares the count from before this call, so only the very
                // first call registers the extra object and the registrations grow exactly once.
                if (calls++ == 0)
                {
                    LastUpdateObserver.Instance.Register(new GameObject("Late"), this);
                }
            }
        }

        [Fact]
        public void AListenerRegisteringAfterTheCullingGroupLeftTheLastUpdateLoopDoesNotBreakIt()
        {
            // During the two frames the culling group leaves the last-update loop while the
            // registrar adds an object in the same pass. No exception may be logged, and the
            // scenery must end hidden.
            Host.BootLevelSystems();
            GameObject scenery = new GameObject("Scenery");
            Host.Build<GameObjectCullingGroup>(g =>
            {
                g.gameObject.AddComponent<Rigidbody2D>();
                g.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                Host.Set(g, "gameObjectGroupList", new List<GameObject> { scenery });
            });
            LateRegistrar registrar = Host.Build<LateRegistrar>();
            EngineLoop.RunFrames(2);

            Assert.False(scenery.activeSelf);
            Assert.DoesNotContain(Debug.Logs, l => l.type == LogType.Exception);
            Assert.Equal(3, registrar.calls);
        }

        [Fact]
        public void CopyPositionMovesItsBodyOntoTheTargetEachFixedStep()
        {
            // Two frames are run before checking that the body sits exactly on the target's
            // (3,4,0).
            Transform target = new GameObject("Target").transform;
            target.position = new Vector3(3, 4, 0);
            CopyPosition copy = Host.Build<CopyPosition>(c =>
            {
                c.gameObject.AddComponent<Rigidbody2D>();
                c.positionToCopy = target;
            });
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(3, 4, 0), copy.transform.position);
        }

        [Fact]
        public void BrotherizeInsertsANewParentAndGathersChildrenUnderIt()
        {
            // The new parent must take the platform's place under Root at its world position
            // (2,3,0). The platform and any child added later are reparented under it.
            GameObject root = new GameObject("Root");
            GameObject platform = new GameObject("Platform");
            platform.transform.SetParent(root.transform, false);
            platform.transform.position = new Vector3(2, 3, 0);
            Brotherize brotherize = platform.AddComponent<Brotherize>();

            GameObject parent = Brotherize.CreateNewParent(platform);
            brotherize.SetNewParent(parent);
            GameObject crate = new GameObject("Crate");
            brotherize.AddChild(crate);

            Assert.Same(root.transform, parent.transform.parent);
            Assert.Equal(new Vector3(2, 3, 0), parent.transform.position);
            Assert.Same(parent.transform, platform.transform.parent);
            Assert.Same(parent.transform, crate.transform.parent);
        }

        /// <summary>
        /// Builds an action that reports the given path event and checkpoint index to the owner's
        /// PlatformAudioInput. The enum is passed as its int value in an unnamed FsmEnum of the
        /// PlatformEvent type.
        /// </summary>
        private static PlatformAudioInputAction AudioAt(PlatformAudioInput.PlatformEvent platformEvent, int checkpoint)
        {
            return new PlatformAudioInputAction
            {
                platformAudioInputGameObject = Owner(),
                platformEvent = new FsmEnum("", typeof(PlatformAudioInput.PlatformEvent), (int)platformEvent),
                checkpointIndex = checkpoint,
                hasAudio = true,
            };
        }

        /// <summary>
        /// Pairs an event with a checkpoint index, for the play, stop and cue slots of an audio
        /// event entry.
        /// </summary>
        private static PlatformAudioInput.PlatformCheckpointEvent At(PlatformAudioInput.PlatformEvent platformEvent, int checkpoint)
        {
            return new PlatformAudioInput.PlatformCheckpointEvent { platformEvent = platformEvent, checkpointIndex = checkpoint };
        }

        [Fact]
        public void PlatformAudioPlaysAndStopsItsSoundsOnThePathEventsItsStatesSend()
        {
            SoundEvent motor = new SoundEvent { eventName = "event:/Platform/Motor", parameterList = new List<SoundEventParameter>() };
            PlayMakerFSM fsm = null;
            // The platform is built inside LoadLevel's setup callback and kept inactive until
            // every field is set. Activation then runs the first state, Leave, whose Start-at-0
            // action is expected to have the motor playing by the time LoadLevel returns.
            Host.LoadLevel("Mill", () =>
            {
                GameObject go = new GameObject("Platform");
                go.SetActive(false);
                SoundComponent sound = go.AddComponent<SoundComponent>();
                sound.id = new ObjectId("");
                sound.soundEventList = new List<SoundEventItem> { new SoundEventItem { id = new ObjectId("Motor"), soundEvent = motor } };
                PlatformAudioInput audio = go.AddComponent<PlatformAudioInput>();
                Host.Set(audio, "soundComponent", sound);
                Host.Set(audio, "platformAudioEventList", new List<PlatformAudioInput.PlatformAudioEvent>
                {
                    new PlatformAudioInput.PlatformAudioEvent
                    {
                        // The motor plays on Start at checkpoint 0 and stops on End at checkpoint
                        // 1, and the cue slot is set to None.
                        soundEventId = new ObjectId("Motor"),
                        playEvent = At(PlatformAudioInput.PlatformEvent.Start, 0),
                        stopEvent = At(PlatformAudioInput.PlatformEvent.End, 1),
                        cueEvent = At(PlatformAudioInput.PlatformEvent.None, 0),
                    },
                });
                fsm = go.AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("Leave", AudioAt(PlatformAudioInput.PlatformEvent.Start, 0)).AddTransition("ARRIVE", "Arrive").AddTransition("HALT", "Halt");
                fsm.Fsm.AddState("Arrive", AudioAt(PlatformAudioInput.PlatformEvent.End, 1)).AddTransition("GO", "Leave");
                fsm.Fsm.AddState("Halt", new PlatformAudioInputStopAction { platformAudioInputGameObject = Owner(), hasAudio = true });
                go.SetActive(true);
            });

            Assert.True(motor.IsPlaying());
            // ARRIVE reports End at 1, which stops the motor. GO returns to Leave and plays it
            // again. HALT's stop action silences it without any path event.
            fsm.SendEvent("ARRIVE");
            Assert.False(motor.IsPlaying());
            fsm.SendEvent("GO");
            Assert.True(motor.IsPlaying());
            fsm.SendEvent("HALT");
            Assert.False(motor.IsPlaying());
        }
    }
}
