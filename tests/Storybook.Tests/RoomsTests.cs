/*
 * Tests room entry reporting and barrier warm-up. Room builds a RoomActivator with a trigger box,
 * and its id is set both in a private field and as the object name. BuildBarrier builds a
 * PlayMaker barrier and is also used by RespawnTests. The brigade's collider is driven through
 * enter and exit triggers, and the test checks that a quick respawn restores the barrier.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class RoomsTests : IDisposable
    {
        public RoomsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        private static RoomActivator Room(string id, float x)
        {
            return Host.Build<RoomActivator>(r =>
            {
                // The room id goes into the private m_roomId. It is what GetCorrespongingRoomID
                // reports to enter listeners.
                Host.Set(r, "m_roomId", new ObjectId(id));
                r.transform.position = new Vector3(x, 0.0f, 0.0f);
                // The room collider must be a trigger for the enter and exit messages below to
                // apply.
                r.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            }, id);
        }

        /// <summary>A PlayMaker barrier as the level holds it: an INIT state and the FSM's save variables.</summary>
        internal static Barrier BuildBarrier(GameEventObserver observer, float x)
        {
            GameObject go = Host.At("Barrier", x);
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            // The FSM gets an INIT state and one bool variable that starts false before the
            // Barrier component is added.
            fsm.Fsm.AddState("INIT");
            fsm.Fsm.Variables.AddVariable(new FsmBool("Z0_m_restorable") { Value = false });
            Barrier barrier = go.AddComponent<Barrier>();
            // The caller's observer decides which respawn events the barrier gets. This test
            // passes different flags than RespawnTests.
            barrier.GameObserver = observer;
            return barrier;
        }

        [Fact]
        public void J7_BrigadeEnteringRoomsIsReportedAndLevelObjectsWarmUp()
        {
            RoomCoordinator coordinator = Host.Build<RoomCoordinator>();
            RoomActivator hall = Room("Hall", 0.0f);
            RoomActivator cave = Room("Cave", 1.0f);
            BoxCollider2D brigade = Host.BuildBrigadeBody();
            Host.Build<MainRespawnSystem>();
            Host.BuildCamera();
            Barrier barrier = BuildBarrier(Host.Observer(false, true), 3.0f);
            List<ObjectId> entered = new List<ObjectId>();
            // The listener records the room id of every enter event in order.
            coordinator.SubscribeToRoomEnterEvent(r => entered.Add(r.GetCorrespongingRoomID()));
            EngineLoop.RunFrame();

            // Entering Hall, entering Cave, then leaving Cave reports Hall, Cave, Hall. Leaving
            // Cave is reported as entering Hall again.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, hall.GetRoomCollider(), brigade);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, cave.GetRoomCollider(), brigade);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, cave.GetRoomCollider(), brigade);
            Assert.Equal(new[] { new ObjectId("Hall"), new ObjectId("Cave"), new ObjectId("Hall") }, entered);

            // The barrier warmed up at its start position; a quick respawn before any save puts it back there.
            barrier.transform.position = new Vector3(8.0f, 0.0f, 0.0f);
            MainRespawnSystem.Instance.QuickRespawnSystem.SignalRespawn(RespawnType.QUICK);
            Assert.Equal(3.0f, barrier.transform.position.x);
        }
    }
}
