using System;
using Com.LuisPedroFonseca.ProCamera2D;
using HutongGames.PlayMaker;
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
    }
}
