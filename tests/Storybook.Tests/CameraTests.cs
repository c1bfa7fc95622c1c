using System;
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

            Assert.True(Host.RunUntil(() => Vector2.Distance(cameraSystem.MainCamera.transform.position, boss.transform.position) < 0.1f));
            Assert.Equal(boss.transform, Assert.Single(cameraSystem.Camera.CameraTargets).TargetTransform);
        }
    
        [Fact]
        public void CinematicActionsAddATargetTheCameraEasesToAndToggleEndsTheSequence()
        {
            CameraSystem.CameraSystem cameraSystem = Host.BuildCamera();
            ProCamera2DCinematics cinematics = cameraSystem.MainCamera.GetComponent<ProCamera2DCinematics>();
            GameObject statue = Host.At("Statue", 4.0f, 3.0f);
            Host.Fsm(new CinematicCameraToggle { UseLetterbox = false });
            EngineLoop.RunFrame();
            Assert.True(cinematics.IsPlaying);
            Assert.False(cinematics.UseLetterbox);

            Host.Fsm(new CinematicCameraAddTarget { Target = new FsmGameObject { Value = statue }, ZoomValue = 1.0f, ZoomTime = 0.1f });
            Assert.True(Host.RunUntil(() => Vector2.Distance(cameraSystem.MainCamera.transform.position, statue.transform.position) < 0.01f));

            Host.Fsm(new CinematicCameraClearTargets());
            EngineLoop.RunFrame();
            Assert.Empty(cinematics.CinematicTargets);
            Host.Fsm(new CinematicCameraToggle { UseLetterbox = false });
            Assert.True(Host.RunUntil(() => !cinematics.IsPlaying));
            Assert.True(cinematics.UseLetterbox);
        }

        [Fact]
        public void RoomActionsEnterATemporaryRoomRemoveItAndForceARoom()
        {
            CameraSystem.CameraSystem cameraSystem = Host.BuildCamera();
            ProCamera2DRooms rooms = cameraSystem.MainCamera.GetComponent<ProCamera2DRooms>();
            rooms.EnterRoom("R0", false);
            FsmString previous = new FsmString("previous");
            Host.Fsm(new CreateAndEnterTemporaryRoom { roomX = 100.0f, roomY = 0.0f, roomWidth = 10.0f, roomHeight = 10.0f, transitionDuration = 0.0f, previousRoomId = previous });
            EngineLoop.RunFrame();
            Assert.Equal(CameraSystem.CameraSystem.TEMPORARY_ROOM_ID, rooms.CurrentRoom.ID);
            Assert.Equal("R0", previous.Value);

            Host.Fsm(new RemoveTemporaryRoom());
            EngineLoop.RunFrame();
            Assert.Null(rooms.GetRoom(CameraSystem.CameraSystem.TEMPORARY_ROOM_ID));

            Host.Fsm(new ForceEnterCameraRoom { useCurrentRoom = false, roomId = "R1", useTransition = false });
            EngineLoop.RunFrame();
            Assert.Equal("R1", rooms.CurrentRoom.ID);
            Assert.True(cameraSystem.MainCamera.transform.position.x >= 40.0f);
        }

        [Fact]
        public void BrigadeActionsPutTheCameraOnTheBrigadeAndOnItsRails()
        {
            Host.Build<SceneReferenceSystem>();
            CameraSystem.CameraSystem cameraSystem = Host.BuildCamera();
            Brigade brigade = Host.BuildBrigadeReference("Brigade", 12.0f);
            Transform reference = brigade.GetFormationManager().GetFormationReference().transform;
            Host.Fsm(new SetBrigadeAsCameraTargetAction { BrigadeStringReference = "Brigade", transitionTime = 0.0f });
            EngineLoop.RunFrame();
            Assert.Equal(reference, Assert.Single(cameraSystem.Camera.CameraTargets).TargetTransform);

            FsmBool railsOn = new FsmBool("rails");
            PlayMakerFSM fsm = Host.Fsm(new GameObject("Rails"), new FsmStateAction[] { new EnableRailsOnBrigade { BrigadeStringReference = "Brigade", transitionTime = 0.0f }, new IsRailsEanbled { storeValue = railsOn } });
            EngineLoop.RunFrame();
            Assert.True(cameraSystem.IsRailsEnabled);
            Assert.True(railsOn.Value);
            Assert.Equal(reference, Assert.Single(cameraSystem.Camera.GetComponent<ProCamera2DRails>().CameraTargets).TargetTransform);
        }
    }
}
