/*
 * Tests checkpoint and quick respawn by building a level's respawn systems, placing respawn points
 * with box colliders, and sending brigade trigger entries through Physics2DHost. Each test runs
 * one engine frame after building the scene and before sending any trigger. Listeners subscribed
 * on the respawn systems record the ids they receive, so the tests can check both which ids fire
 * and in what order. Every test starts and ends with an empty world.
 */
using System.Collections.Generic;
using Assets.src.GameEntities;
using System;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class RespawnTests : IDisposable
    {
        public RespawnTests()
        {
            // xUnit creates a new instance for each test, so this reset runs before every test and
            // the one in Dispose runs after it.
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>
        /// Touching the checkpoint has to both activate it and record the barrier's state, because
        /// the later death respawn puts the barrier back where it stood.
        /// </summary>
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
            // The name passed here is what the activation listener reports, which is why the
            // assertion below expects ObjectId "CP1".
            RespawnPoint checkpoint = Host.Build<RespawnPoint>(null, "CP1");
            checkpoint.transform.position = new Vector3(2.0f, 0.0f, 0.0f);
            BoxCollider2D area = checkpoint.gameObject.AddComponent<BoxCollider2D>();
            // The barrier is built at x = 4. That is the position the respawn must restore after
            // the test moves it.
            Barrier barrier = RoomsTests.BuildBarrier(Host.Observer(true, false), 4.0f);
            BoxCollider2D brigade = Host.BuildBrigadeBody(2.0f);
            // The value stays null unless the activation listener fires, so the equality check
            // below also fails when nothing activated.
            ObjectId activated = null;
            MainRespawnSystem.Instance.CheckpointSystem.SubscribeToActivation(new ListenerMethod<ObjectId>(id => activated = id));
            EngineLoop.RunFrame();

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, brigade);
            Assert.Equal(new ObjectId("CP1"), activated);
            Assert.True(checkpoint.IsActive());
            // The active respawn point is the checkpoint that was just touched, at x = 2.
            Assert.Equal(new Vector3(2.0f, 0.0f, 0.0f), MainRespawnSystem.Instance.CheckpointSystem.GetActiveRespawnPoint().transform.position);

            // Moving the barrier to x = 9 after the checkpoint and then respawning by death should
            // bring it back to x = 4.
            barrier.transform.position = new Vector3(9.0f, 0.0f, 0.0f);
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            Assert.Equal(4.0f, barrier.transform.position.x);
        }

        /// <summary>The level's respawn systems: save, respawn, camera and start point.</summary>
        private static void RespawnLevel()
        {
            // This is the same setup as the first test, except that the start point gets no event
            // observer.
            Host.BuildSaveSystem();
            Host.Build<MainRespawnSystem>();
            Host.BuildCamera();
            Host.Build<FormationStartPointSystem>(f =>
            {
                f.firstLevelName = "Level1";
                f.savableObject = f.gameObject.AddComponent<SavableObject>();
                f.savableObject.savableUID = new SavableUID();
            });
        }

        /// <summary>
        /// Builds a respawn point with the given name at (x, 0, 0), quick or not. It returns the
        /// added collider, which the tests use as the trigger area for SendTrigger.
        /// </summary>
        private static Collider2D Point(string name, float x, bool quick)
        {
            RespawnPoint point = Host.Build<RespawnPoint>(p => p.BehaveAsQuickRespawn = quick, name);
            point.transform.position = new Vector3(x, 0.0f, 0.0f);
            return point.gameObject.AddComponent<BoxCollider2D>();
        }

        [Fact]
        public void QuickRespawnPointsFireTheirActivationOnceAndTheRespawnHandsTheActiveOne()
        {
            RespawnLevel();
            Collider2D first = Point("Q1", 10.0f, true);
            Collider2D second = Point("Q2", 20.0f, true);
            Collider2D checkpoint = Point("CP", 30.0f, false);
            // The brigade stands at x = -50, left of every point. Contacts only happen through the
            // explicit SendTrigger calls.
            BoxCollider2D brigade = Host.BuildBrigadeBody(-50.0f);
            GenericRespawnSystem quick = MainRespawnSystem.Instance.QuickRespawnSystem;
            List<ObjectId> activated = new List<ObjectId>();
            List<ObjectId> respawned = new List<ObjectId>();
            quick.SubscribeToActivation(new ListenerMethod<ObjectId>(activated.Add));
            quick.SubscribeToRespawn(new ListenerMethod<ObjectId>(respawned.Add));
            EngineLoop.RunFrame();

            // Q1 is entered twice but appears only once in the expected list. Re-entering an
            // already active quick point must not fire activation again.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, first, brigade);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, first, brigade);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, second, brigade);
            // CP is an ordinary checkpoint, so entering it adds nothing to the quick system's
            // activation list.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, checkpoint, brigade);
            Assert.Equal(new[] { new ObjectId("Q1"), new ObjectId("Q2") }, activated);
            // After Q1 and then Q2, only Q2 is active: activating one quick point deactivates the
            // previous one.
            Assert.True(second.GetComponent<RespawnPoint>().IsActive());
            Assert.False(first.GetComponent<RespawnPoint>().IsActive());

            // A quick respawn fires the respawn listeners once, with the active point Q2, which
            // sits at x = 20.
            quick.SignalRespawn(RespawnType.QUICK);
            Assert.Equal(new[] { new ObjectId("Q2") }, respawned);
            Assert.Equal(20.0f, quick.GetActiveRespawnPoint().transform.position.x);
        }

        [Fact]
        public void CheckpointGraphicsLightTheActivatedCheckpointAndDimTheOthers()
        {
            RespawnLevel();
            Collider2D first = Point("CP1", 10.0f, false);
            Collider2D second = Point("CP2", 20.0f, false);
            // Each checkpoint gets an Animator before its CheckpointGraphics. The assertions read
            // the triggers set on these animators.
            Animator firstLight = first.gameObject.AddComponent<Animator>();
            Animator secondLight = second.gameObject.AddComponent<Animator>();
            first.gameObject.AddComponent<CheckpointGraphics>();
            second.gameObject.AddComponent<CheckpointGraphics>();
            BoxCollider2D brigade = Host.BuildBrigadeBody(-50.0f);
            EngineLoop.RunFrame();
            // The triggers are checked by hash, so these names must match the trigger names that
            // CheckpointGraphics sets.
            int start = Animator.StringToHash("ActivateStartAnimation");
            int deactivate = Animator.StringToHash("Deactivate");

            // Activating CP1 sets its start trigger and sets Deactivate on CP2, and neither
            // animator carries the other trigger.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, first, brigade);
            Assert.True(firstLight.GetTrigger(start) && !firstLight.GetTrigger(deactivate));
            Assert.True(secondLight.GetTrigger(deactivate) && !secondLight.GetTrigger(start));

            // Activating CP2 swaps both animators. CP1's earlier start trigger must be gone, not
            // just joined by Deactivate.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, second, brigade);
            Assert.True(firstLight.GetTrigger(deactivate) && !firstLight.GetTrigger(start));
            Assert.True(secondLight.GetTrigger(start) && !secondLight.GetTrigger(deactivate));
        }
    }
}
