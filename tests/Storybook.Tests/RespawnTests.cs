using System;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class RespawnTests : IDisposable
    {
        public RespawnTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        [Fact]
        public void J37_CheckpointTheBrigadeTouchesSavesLevelObjectsAndRespawnRestoresThem()
        {
            Host.BuildSaveSystem();
            Host.Build<MainRespawnSystem>();
            Host.BuildCamera();
            Host.Build<FormationStartPointSystem>(f =>
            {
                f.gameEventObserver = Host.Observer(true, false);
                f.firstLevelName = "Level1";
                f.savableObject = f.gameObject.AddComponent<SavableObject>();
                f.savableObject.savableUID = new SavableUID();
            });
            RespawnPoint checkpoint = Host.Build<RespawnPoint>(null, "CP1");
            checkpoint.transform.position = new Vector3(2.0f, 0.0f, 0.0f);
            BoxCollider2D area = checkpoint.gameObject.AddComponent<BoxCollider2D>();
            Barrier barrier = RoomsTests.BuildBarrier(Host.Observer(true, false), 4.0f);
            BoxCollider2D brigade = Host.BuildBrigadeBody(2.0f);
            ObjectId activated = null;
            MainRespawnSystem.Instance.CheckpointSystem.SubscribeToActivation(new ListenerMethod<ObjectId>(id => activated = id));
            EngineLoop.RunFrame();

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, brigade);
            Assert.Equal(new ObjectId("CP1"), activated);
            Assert.True(checkpoint.IsActive());
            Assert.Equal(new Vector3(2.0f, 0.0f, 0.0f), MainRespawnSystem.Instance.CheckpointSystem.GetActiveRespawnPoint().transform.position);

            barrier.transform.position = new Vector3(9.0f, 0.0f, 0.0f);
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            Assert.Equal(4.0f, barrier.transform.position.x);
        }
    }
}
