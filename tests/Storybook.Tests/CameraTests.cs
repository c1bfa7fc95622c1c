/*
 * Drives the camera system through PlayMaker actions, trigger listeners and direct calls, then
 * checks the camera's targets, rooms, rails, cinematic state or position. Each test builds what it
 * needs with Host and steps the engine with EngineLoop, either one frame at a time or through
 * RunUntil until a condition holds. The constructor and Dispose both reset the world, so nothing
 * built in one test is left for the next. For the trigger tests, Brigade builds a brigade and adds
 * a rails component to the camera, and Area builds trigger areas that pass contacts to listeners.
 * Walk sends one contact and returns the camera's single target, which those tests compare after
 * each step.
 */
using System;
using System.Collections.Generic;
using Storybook.Triggers;
using Storybook.Triggers.Base;
using Com.LuisPedroFonseca.ProCamera2D;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class CameraTests : IDisposable
    {
        public CameraTests()
        {
            // Resetting here as well as in Dispose means the test also starts empty when an
            // earlier test left state behind.
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        [Fact]
        public void J40_FsmStateSetsTheCameraTargetAndTheCameraFollowsIt()
        {
            CameraSystem.CameraSystem cameraSystem = Host.BuildCamera();
            GameObject boss = Host.At("Boss", 6.0f, 2.0f);
            Host.Fsm(new SetGameObjectAsCameraTargetAction { target = new FsmGameObject { Value = boss }, transitionTime = 0.0f });

            // RunUntil keeps stepping frames until the camera is within 0.1 units of the boss at
            // (6, 2). The assertion fails if it gives up first.
            Assert.True(Host.RunUntil(() => Vector2.Distance(cameraSystem.MainCamera.transform.position, boss.transform.position) < 0.1f));
            // Assert.Single also proves that the action replaced every earlier target, leaving
            // exactly one.
            Assert.Equal(boss.transform, Assert.Single(cameraSystem.Camera.CameraTargets).TargetTransform);
        }
    
        [Fact]
        public void CinematicActionsAddATargetTheCameraEasesToAndToggleEndsTheSequence()
        {
            CameraSystem.CameraSystem cameraSystem = Host.BuildCamera();
            ProCamera2DCinematics cinematics = cameraSystem.MainCamera.GetComponent<ProCamera2DCinematics>();
            GameObject statue = Host.At("Statue", 4.0f, 3.0f);
            // This first toggle starts the cinematic sequence. The frame after it lets the FSM
            // state enter and run the action.
            Host.Fsm(new CinematicCameraToggle { UseLetterbox = false });
            EngineLoop.RunFrame();
            Assert.True(cinematics.IsPlaying);
            Assert.False(cinematics.UseLetterbox);

            Host.Fsm(new CinematicCameraAddTarget { Target = new FsmGameObject { Value = statue }, ZoomValue = 1.0f, ZoomTime = 0.1f });
            // This tolerance of 0.01 is tighter than the follow test's, so the camera must
            // actually reach the statue at (4, 3) and not just approach it.
            Assert.True(Host.RunUntil(() => Vector2.Distance(cameraSystem.MainCamera.transform.position, statue.transform.position) < 0.01f));

            Host.Fsm(new CinematicCameraClearTargets());
            EngineLoop.RunFrame();
            Assert.Empty(cinematics.CinematicTargets);
            // The second toggle ends the sequence, and RunUntil waits for playback to stop. Once
            // it has ended, UseLetterbox reads true again, so the toggle's false setting holds
            // only while the sequence plays.
            Host.Fsm(new CinematicCameraToggle { UseLetterbox = false });
            Assert.True(Host.RunUntil(() => !cinematics.IsPlaying));
            Assert.True(cinematics.UseLetterbox);
        }

        [Fact]
        public void RoomActionsEnterATemporaryRoomRemoveItAndForceARoom()
        {
            CameraSystem.CameraSystem cameraSystem = Host.BuildCamera();
            ProCamera2DRooms rooms = cameraSystem.MainCamera.GetComponent<ProCamera2DRooms>();
            // Entering R0 first gives the temporary-room action a current room to record. The test
            // expects previousRoomId to hold "R0" afterwards.
            rooms.EnterRoom("R0", false);
            FsmString previous = new FsmString("previous");
            // This builds a 10 by 10 room at x = 100 with no transition, so the room change is
            // visible after a single frame.
            Host.Fsm(new CreateAndEnterTemporaryRoom { roomX = 100.0f, roomY = 0.0f, roomWidth = 10.0f, roomHeight = 10.0f, transitionDuration = 0.0f, previousRoomId = previous });
            EngineLoop.RunFrame();
            Assert.Equal(CameraSystem.CameraSystem.TEMPORARY_ROOM_ID, rooms.CurrentRoom.ID);
            Assert.Equal("R0", previous.Value);

            Host.Fsm(new RemoveTemporaryRoom());
            EngineLoop.RunFrame();
            // GetRoom returning null shows that the temporary room is removed from the room list,
            // not merely left.
            Assert.Null(rooms.GetRoom(CameraSystem.CameraSystem.TEMPORARY_ROOM_ID));

            Host.Fsm(new ForceEnterCameraRoom { useCurrentRoom = false, roomId = "R1", useTransition = false });
            EngineLoop.RunFrame();
            Assert.Equal("R1", rooms.CurrentRoom.ID);
            // Because useTransition is false, the camera is expected to be at or beyond x = 40 in
            // the same frame that R1 becomes current.
            Assert.True(cameraSystem.MainCamera.transform.position.x >= 40.0f);
        }

        [Fact]
        public void BrigadeActionsPutTheCameraOnTheBrigadeAndOnItsRails()
        {
            Host.Build<SceneReferenceSystem>();
            CameraSystem.CameraSystem cameraSystem = Host.BuildCamera();
            // The brigade actions find this brigade by the string "Brigade", the same name given
            // here.
            Brigade brigade = Host.BuildBrigadeReference("Brigade", 12.0f);
            Transform reference = brigade.GetFormationManager().GetFormationReference().transform;
            Host.Fsm(new SetBrigadeAsCameraTargetAction { BrigadeStringReference = "Brigade", transitionTime = 0.0f });
            EngineLoop.RunFrame();
            // The camera's single target is the formation reference, not any one character of the
            // brigade.
            Assert.Equal(reference, Assert.Single(cameraSystem.Camera.CameraTargets).TargetTransform);

            FsmBool railsOn = new FsmBool("rails");
            // Both actions share one state and run in list order. IsRailsEanbled therefore reads
            // the rails flag after EnableRailsOnBrigade has set it.
            PlayMakerFSM fsm = Host.Fsm(new GameObject("Rails"), new FsmStateAction[] { new EnableRailsOnBrigade { BrigadeStringReference = "Brigade", transitionTime = 0.0f }, new IsRailsEanbled { storeValue = railsOn } });
            EngineLoop.RunFrame();
            Assert.True(cameraSystem.IsRailsEnabled);
            Assert.True(railsOn.Value);
            // The rails component takes the formation reference as its only target.
            Assert.Equal(reference, Assert.Single(cameraSystem.Camera.GetComponent<ProCamera2DRails>().CameraTargets).TargetTransform);
        }

        /// <summary>A real brigade in the level, the camera holding its rails component too.</summary>
        private static Host.SpecialBrigade Brigade()
        {
            Host.SpecialBrigade b = Host.BuildSpecialBrigade();
            // ProCamera2DRails is added to the camera of the singleton instance, which the rails
            // listeners and the trigger tests read back.
            CameraSystem.CameraSystem.Instance.Camera.gameObject.AddComponent<ProCamera2DRails>();
            return b;
        }

        /// <summary>A hidden trigger area far from the brigade, handing its enter and exit to the listeners.</summary>
        private static Collider2D Area(string name, float x, params TriggerListener[] listeners)
        {
            // This builds a named HiddenTrigger at (x, 0) with its own trigger collider. The areas
            // are spaced 10 units apart, and the returned collider is what Walk reports contacts
            // on.
            return Host.Build<HiddenTrigger>(t =>
            {
                t.transform.position = new Vector3(x, 0.0f, 0.0f);
                t.collider2d = t.gameObject.AddComponent<BoxCollider2D>();
                t.collider2d.isTrigger = true;
                t.collisionMask = 1;
                t.listeners = new List<TriggerListener>(listeners);
            }, name).collider2d;
        }

        private static Transform Walk(ContactPhase2D phase, Collider2D area, Component body)
        {
            // The contact is sent straight to the area's collider, so no body has to move to set
            // off the listeners.
            Physics2DHost.SendTrigger(phase, area, body.GetComponent<Collider2D>());
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            // The transform is returned only when there is exactly one camera target. Otherwise
            // the result is null, so a mixed target list fails the comparison instead of matching
            // its first entry.
            return CameraSystem.CameraSystem.Instance.Camera.CameraTargets.Count == 1 ? CameraSystem.CameraSystem.Instance.Camera.CameraTargets[0].TargetTransform : null;
        }

        [Fact]
        public void TriggerListenersPutTheCameraOnTheBrigadeOneOfItsCharactersOrAnObject()
        {
            Host.SpecialBrigade b = Brigade();
            Transform reference = b.Manager.GetFormationReference().transform;
            GameObject statue = Host.At("Statue", 30.0f);
            Collider2D onBrigade = Area("OnBrigade", 10.0f, Host.Build<SetBrigadeAsCameraTarget>());
            Collider2D onBea = Area("OnBea", 20.0f, Host.Build<SetBrigadeCharacterAsCameraTarget>(l => { l.Curve = new AnimationCurve(); l.CharacterId = new ObjectId("Bea"); }));
            // No object is configured here, so the expected target is the body that enters, which
            // in this test is the formation reference.
            Collider2D onEntering = Area("OnEntering", 30.0f, Host.Build<SetGameObjectAsCameraTarget>(l => l.Curve = new AnimationCurve()));
            // SetCameraTarget is configured through a setter config of kind GAMEOBJECT that points
            // at the statue. It is not one of the dedicated listener types.
            SetCameraTarget setter = Host.Build<SetCameraTarget>(l => l.TargetConfig.CameraSetConfig = new CameraTargetSetter.CameraSetterConfig { TargetKind = CameraTargetSetter.TargetType.GAMEOBJECT, Target = statue });
            Collider2D onStatue = Area("OnStatue", 40.0f, setter);
            BoxCollider2D stranger = Host.At("Stranger", 50.0f).AddComponent<BoxCollider2D>();
            // This frame lets every built component start before any contact is sent.
            EngineLoop.RunFrame();

            // The statue comes first so that each later step has to change the target and cannot
            // pass by leaving an earlier one in place.
            Assert.Equal(statue.transform, Walk(ContactPhase2D.Enter, onStatue, reference));
            Assert.Equal(reference, Walk(ContactPhase2D.Enter, onBrigade, reference));
            Assert.Equal(b.Chara("Bea").transform, Walk(ContactPhase2D.Enter, onBea, reference));
            Assert.Equal(reference, Walk(ContactPhase2D.Enter, onEntering, reference));
            // Only the brigade moves the camera: another body entering leaves it where it is.
            Assert.Equal(reference, Walk(ContactPhase2D.Enter, onStatue, stranger));
        }

        [Fact]
        public void RailTriggersPutTheBrigadeOnTheCameraRailsAndTakeItOff()
        {
            Host.SpecialBrigade b = Brigade();
            Transform reference = b.Manager.GetFormationReference().transform;
            CameraSystem.CameraSystem cameraSystem = CameraSystem.CameraSystem.Instance;
            ProCamera2DRails rails = cameraSystem.Camera.GetComponent<ProCamera2DRails>();
            // Each call builds a new setter, so no two listeners share one config object.
            CameraTargetSetter OnBrigade() => new CameraTargetSetter { CameraSetConfig = new CameraTargetSetter.CameraSetterConfig { TargetKind = CameraTargetSetter.TargetType.BRIGADE } };
            Collider2D enable = Area("Enable", 10.0f, Host.Build<EnableRailsMode>(l => l.TargetConfig = OnBrigade()));
            Collider2D disable = Area("Disable", 20.0f, Host.Build<DisableRailsMode>(l => l.TargetConfig = OnBrigade()));
            Collider2D section = Area("Section", 30.0f, Host.Build<RailsController>(l =>
            {
                l.TargetConfigOnEnter = OnBrigade();
                l.TargetConfigOnExit = new CameraTargetSetter { CameraSetConfig = new CameraTargetSetter.CameraSetterConfig { TargetKind = CameraTargetSetter.TargetType.BRIGADE_CHARA, CharacterId = new ObjectId("Ciro") } };
            }));
            // Starting with the formation reference as the only target lets the disable step show
            // that the reference is back among the camera's targets.
            cameraSystem.SetTargetAndRemoveAll(reference);
            EngineLoop.RunFrame();

            Walk(ContactPhase2D.Enter, enable, reference);
            Assert.True(cameraSystem.IsRailsEnabled);
            Assert.Equal(reference, Assert.Single(rails.CameraTargets).TargetTransform);
            Walk(ContactPhase2D.Enter, disable, reference);
            Assert.False(cameraSystem.IsRailsEnabled);
            Assert.Contains(cameraSystem.Camera.CameraTargets, t => t.TargetTransform == reference);

            // RailsController turns the rails on when the area is entered and off when it is left.
            // On exit it applies its separate exit config.
            Walk(ContactPhase2D.Enter, section, reference);
            Assert.True(cameraSystem.IsRailsEnabled);
            Walk(ContactPhase2D.Exit, section, reference);
            Assert.False(cameraSystem.IsRailsEnabled);
            // Off the rails the camera takes the exit's target, Ciro, back among its own.
            Assert.Contains(cameraSystem.Camera.CameraTargets, t => t.TargetTransform == b.Chara("Ciro").transform);
        }

        [Fact]
        public void ATargetSetDuringAnExclusiveTargetIsTheOnlyOneALaterExclusiveTargetGivesBack()
        {
            CameraSystem.CameraSystem cameraSystem = Host.BuildCamera();
            Transform splash = Host.At("Splash", 2.0f).transform;
            Transform hero = Host.At("Hero", 4.0f).transform;
            Transform particle = Host.At("Particle", 6.0f).transform;
            // Trace: splash is set, then particle becomes exclusive, and hero is set while
            // particle is still exclusive. A second exclusive on particle is then undone through
            // the value it returned, and hero, the target set during the first exclusive, must be
            // the only one left.
            cameraSystem.SetTargetAndRemoveAll(splash);
            cameraSystem.SetExclusiveTarget(particle);
            cameraSystem.SetTargetAndRemoveAll(hero);

            cameraSystem.UnsetExlusiveTarget(cameraSystem.SetExclusiveTarget(particle));
            Assert.Equal(hero, Assert.Single(cameraSystem.Camera.CameraTargets).TargetTransform);
        }

        [Fact]
        public void FollowCameraClosesOnItsTargetEachFixedStepAndHoldsStillWithoutOne()
        {
            GameObject hero = Host.At("Hero", 10.0f, 4.0f);
            FollowCamera follow = Host.Build<FollowCamera>(f => f.target = hero);
            // Idle is built without configuration, so it has no target. It is expected to stay at
            // the origin however many frames RunUntil steps.
            FollowCamera idle = Host.Build<FollowCamera>(null, "Idle");

            Assert.True(Host.RunUntil(() => Vector2.Distance(follow.transform.position, hero.transform.position) < 0.1f));
            Assert.Equal(Vector3.zero, idle.transform.position);
        }
    }
}
