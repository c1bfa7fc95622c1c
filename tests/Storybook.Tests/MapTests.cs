/*
 * Drives the map bookkeeping through game events. Entered rooms record their chests and NPCs in a
 * collector, and unlockers set hints or sector names from triggers and item notifications.
 * Checkpoint respawns rewind the sector name, the opened chests and the rescued NPCs. Each test
 * builds only the systems it needs through Host and runs a frame so they can wire up. It then
 * fires triggers with SendMessage and changes character and NPC state directly. Map marks sit on a
 * dedicated layer that the notifier's mask selects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class MapTests : IDisposable
    {
        /// <summary>
        /// The map marks use layer 9, and the notifier's mask 1 &lt;&lt; 9 = 512 selects that layer
        /// alone.
        /// </summary>
        private const int MapLayer = 9;

        public MapTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>
        /// The element is added while its object is inactive, so the setup delegate (for example,
        /// linking the chest character) runs before Unity calls the component's Awake and OnEnable.
        /// Reactivating the object then runs them with the links already in place. The collider is
        /// a trigger on layer 9.
        /// </summary>
        private static T OnMapLayer<T>(string name, float x, Action<T> setup) where T : MapElement
        {
            GameObject go = Host.At(name, x);
            go.SetActive(false);
            go.layer = MapLayer;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            T element = go.AddComponent<T>();
            setup(element);
            go.SetActive(true);
            return element;
        }

        [Fact]
        public void EnteringARoomRecordsItsChestAndNpcAndOpeningOrRescuingTakesThemOffTheRoom()
        {
            Host.Build<SaveSystem>();
            Host.Build<LevelSystem>();
            Host.ObserveItems();
            Host.Build<NPCSystem>();
            RoomCoordinator coordinator = Host.Build<RoomCoordinator>();
            MapInfoCollector collector = Host.Build<MapInfoCollector>(m => { Host.Set(m, "m_poolSize", 4); Host.Set(m, "m_worldPoolSize", 2); });
            Host.Build<MapElementNotifier>(n =>
            {
                // Only colliders on layer 9 reach the notifier, which keeps the room's own trigger
                // and the brigade out of the mark scan.
                n.mapElementLayer = 1 << MapLayer;
                n.NpcMapModule = new NpcMapModule();
                n.ChestMapModule = new ChestMapModule();
                n.gameEventObserver = new GameEventObserver();
            });
            RoomActivator hall = Host.Build<RoomActivator>(r =>
            {
                BoxCollider2D area = r.gameObject.AddComponent<BoxCollider2D>();
                area.isTrigger = true;
                // The hall's trigger is 20 by 10, and the assertions below expect both the chest
                // mark at x = 3 and Miller's mark at x = -3 to count as inside it.
                area.size = new Vector2(20.0f, 10.0f);
                Host.Set(r, "m_roomId", Host.Id("Hall"));
            }, "Hall");
            Character chest = Host.Build<Character>(null, "Chest1");
            ChestMapElement chestMark = OnMapLayer<ChestMapElement>("ChestMark", 3.0f, c => c.chestCharacter = chest);
            Npc miller = Host.Npc("Miller", Npc.State.READY);
            NpcMapElement millerMark = OnMapLayer<NpcMapElement>("MillerMark", -3.0f, m => m.npcCharacter = miller.character);
            // One frame lets every built system start and subscribe before the level load is
            // completed.
            EngineLoop.RunFrame();

            // RoomCoordinator has made the warm-up calls; the level load ends.
            LevelSystem.Instance.LoadComplete();

            GameObject brigade = new GameObject("Brigade");
            brigade.AddComponent<FormationReference>();
            // SendMessage calls the room's OnTriggerEnter2D directly, without physics. The
            // collider belongs to an object with a FormationReference, standing in for the brigade
            // entering.
            hall.gameObject.SendMessage("OnTriggerEnter2D", brigade.AddComponent<BoxCollider2D>());
            EngineLoop.RunFrame();

            ObjectId level = coordinator.LevelId;
            MapRoomInfoCollector room = collector.GetRoomInfo(Host.Id("Hall"));
            Assert.True(room.IsVisited);
            Assert.True(collector.HasVisitedWorld(level));
            Assert.Equal(1, room.NumChest);
            Assert.Equal(new[] { Host.Id("Miller") }, room.ReadyNPCs);
            Assert.Equal(1, collector.GetTotalChestCount(level));
            Assert.Equal(1, collector.GetTotalNPCCount(level));

            // Opening the chest (its character dies) and moving Miller from READY to QUEST take
            // both off the room: NumChest goes 1 → 0 and ReadyNPCs empties. The level totals
            // report one opened chest and one found NPC.
            chest.SetDead(DeathType.NORMAL);
            miller.SetState(Npc.State.QUEST);
            Assert.Equal(0, room.NumChest);
            Assert.Empty(room.ReadyNPCs);
            Assert.Equal(1, collector.GetOpenedChestCount(level));
            Assert.Equal(1, collector.GetFoundNPCCount(level));

            // destroyed, it leaves the save and level systems' events
            object slotLoaded = Host.Get(collector, "m_onSaveSlotLoadMethod");
            // The listener was read before the destroy so that the same delegate can be looked for
            // afterwards. Unity applies Destroy at the end of a frame, hence the frame before the
            // checks.
            UnityEngine.Object.Destroy(collector.gameObject);
            EngineLoop.RunFrame();
            Assert.False(((EventPublisher<ObjectId, SaveGameMessage>)Host.Get(SaveSystem.Instance, "m_onSlotLoaded")).ContainsListenerMethod((ListenerMethod<ObjectId, SaveGameMessage>)slotLoaded));
            // OnLoadComplete is a private static field read by reflection. A null value means it
            // has no subscribers at all, which also satisfies the check.
            Delegate loaded = (Delegate)typeof(LevelSystem).GetField("OnLoadComplete", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            Assert.True(loaded == null || Array.TrueForAll(loaded.GetInvocationList(), d => d.Target != (object)collector));
        }

        [Fact]
        public void HintUnlockerAndAFinishedTutorialSetTheLevelsHintAndASectorTriggerNamesTheSector()
        {
            Host.ObserveItems();
            ObjectId level = Host.Id("medievalLevel");
            Type owner = typeof(HintSystem);
            HintSystem hints = Host.Build<HintSystem>(h =>
            {
                Host.Set(h, "gameEventObserver", new GameEventObserver());
                Host.Set(h, "hintList", Host.ListOf(owner, "HintLevelData", new object[]
                {
                    "levelId", level,
                    "hintList", Host.ListOf(owner, "HintConditionData",
                        new object[] { "conditionId", Host.Id("SawBridge"), "hintId", Host.Id("hint.bridge") },
                        new object[] { "conditionId", Host.Id("Intro"), "hintId", Host.Id("hint.intro") }),
                }));
            });
            HintUnlocker bridge = Host.Build<HintUnlocker>(u => Host.Set(u, "conditionId", Host.Id("SawBridge")));
            SectorNameSystem sectors = Host.Build<SectorNameSystem>(s => Host.Set(s, "gameEventObserver", new GameEventObserver()));
            SectorNameUnlocker square = Host.Build<SectorNameUnlocker>(u => Host.Set(u, "sectorNameId", Host.Id("Square")));
            List<ObjectId> named = new List<ObjectId>();
            sectors.SubscribeToSectorNameUnlockEvent(named.Add);
            EngineLoop.RunFrame();

            // The unlocker's condition SawBridge maps to hint.bridge in the medieval level's list,
            // so entering its trigger sets that hint.
            bridge.OnEnter(null, new GameObject("Brigade"));
            Assert.Equal(Host.Id("hint.bridge"), hints.GetActiveHint(level));
            // An eTutorial notification for Intro switches the hint to hint.intro. The eNPC
            // notification with SawBridge's id then leaves it unchanged, so the item type matters
            // as well as the id.
            ItemChangeStateObserver.Instance.NotifyItemStateChanged(EChangingStatusItemType.eTutorial, Host.Id("Intro"));
            Assert.Equal(Host.Id("hint.intro"), hints.GetActiveHint(level));
            ItemChangeStateObserver.Instance.NotifyItemStateChanged(EChangingStatusItemType.eNPC, Host.Id("SawBridge"));
            Assert.Equal(Host.Id("hint.intro"), hints.GetActiveHint(level));

            square.gameObject.SendMessage("OnTriggerEnter2D", new GameObject("Brigade").AddComponent<BoxCollider2D>());
            // Entering the Square trigger sets the last sector name and raises the unlock event
            // exactly once.
            Assert.Equal(Host.Id("Square"), sectors.LastSectorNameId);
            Assert.Equal(new[] { Host.Id("Square") }, named);
        }

        [Fact]
        public void FinalPlotHintWaitsForEveryQuestThenTellsOfTheWorldsStillToExplore()
        {
            Host.Build<SaveSystem>();
            Host.Build<LevelSystem>();
            Host.Build<LastUpdateObserver>();
            Host.ObserveItems();
            Host.Build<NPCSystem>();
            Host.Build<RoomCoordinator>();
            Host.Build<MapInfoCollector>(m => Host.Set(m, "m_worldPoolSize", 2));
            Host.Build<MapElementNotifier>(n => { n.NpcMapModule = new NpcMapModule(); n.ChestMapModule = new ChestMapModule(); n.gameEventObserver = new GameEventObserver(); });
            // The only quest, "Lost", has a RETURN task for Miller. The final-plot unlocker has a
            // verified condition (PlotDone) and a not-verified one (PlotNotYet).
            QuestSystem quests = Host.QuestSystem(Host.Quest("Lost", "Miller", Task.TaskType.RETURN));
            ObjectId library = Host.Id("libraryLevel");
            Type owner = typeof(HintSystem);
            HintSystem hints = Host.Build<HintSystem>(h =>
            {
                Host.Set(h, "gameEventObserver", new GameEventObserver());
                Host.Set(h, "hintList", Host.ListOf(owner, "HintLevelData", new object[]
                {
                    "levelId", library,
                    "hintList", Host.ListOf(owner, "HintConditionData",
                        new object[] { "conditionId", Host.Id("PlotDone"), "hintId", Host.Id("hint.final") },
                        new object[] { "conditionId", Host.Id("PlotNotYet"), "hintId", Host.Id("hint.explore") }),
                }));
            });
            Host.Build<FinalPlotHintUnlocker>(f =>
            {
                Host.Set(f, "verifiedConditionId", Host.Id("PlotDone"));
                Host.Set(f, "notVerifiedConditionId", Host.Id("PlotNotYet"));
            });
            EngineLoop.RunFrame();

            // A frame follows each change so the unlocker can react before the hint is read.
            ItemChangeStateObserver.Instance.NotifyItemStateChanged(EChangingStatusItemType.eNPC, Host.Id("Miller"));
            EngineLoop.RunFrame();
            // With Miller notified but the quest's task still open, no hint is active yet.
            Assert.Null(hints.GetActiveHint(library));

            quests.SetTaskCompleted(Host.Id("Lost"), Task.TaskType.RETURN);
            EngineLoop.RunFrame();
            // Once the RETURN task completes, the not-verified condition's hint.explore becomes
            // active rather than hint.final.
            Assert.Equal(Host.Id("hint.explore"), hints.GetActiveHint(library));
        }

        [Fact]
        public void RespawnGivesBackTheSectorNameOfTheCheckpoint()
        {
            Host.SpecialBrigade team = Host.BuildSpecialBrigade();
            CameraSystem.CameraSystem.Instance.Camera.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms>();
            // The observer follows checkpoint activation and respawn; the rollback below depends
            // on both.
            SectorNameSystem sectors = Host.Build<SectorNameSystem>(s => Host.Set(s, "gameEventObserver", new GameEventObserver { subscribeToCheckPointActivation = true, subscribeToCheckPointRespawn = true }));
            SectorNameUnlocker square = Host.Build<SectorNameUnlocker>(u => Host.Set(u, "sectorNameId", Host.Id("Square")));
            SectorNameUnlocker tower = Host.Build<SectorNameUnlocker>(u => Host.Set(u, "sectorNameId", Host.Id("Tower")));
            RespawnPoint checkpoint = Host.Build<RespawnPoint>(null, "Checkpoint1");
            List<ObjectId> restored = new List<ObjectId>();
            // The restore event hands over a raw id, which is wrapped back into an ObjectId for
            // comparison.
            sectors.SubscribeToSectorNameRestoreEvent(id => restored.Add(new ObjectId(id)));
            EngineLoop.RunFrame();
            Collider2D brigade = team.Characters[0].GetComponent<Collider2D>();

            // The order is Square, then the checkpoint, then Tower. Square is therefore the name
            // current when the checkpoint activates, and Tower comes after it.
            square.gameObject.SendMessage("OnTriggerEnter2D", brigade);
            checkpoint.gameObject.SendMessage("OnTriggerEnter2D", brigade);
            tower.gameObject.SendMessage("OnTriggerEnter2D", brigade);
            Assert.Equal(Host.Id("Tower"), sectors.LastSectorNameId);

            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            // Respawning rolls the name back from Tower to Square and reports Square once through
            // the restore event.
            Assert.Equal(Host.Id("Square"), sectors.LastSectorNameId);
            Assert.Equal(new[] { Host.Id("Square") }, restored);
        }

        [Fact]
        public void ASecondRespawnBeforeANewCheckpointDoesNotRewindTheSameChestsAgain()
        {
            ChestMapModule chests = new ChestMapModule();
            // One chest is counted and its event raised, then two restores run back to back. The
            // count must end at 1, so a repeated restore without a new checkpoint must not lower
            // it a second time.
            chests.AddChestOpened();
            chests.ChestOpenedEvent();
            chests.RestoreTransitionState();
            chests.RestoreTransitionState();
            Assert.Equal(1, chests.GetOpenedChestCount());
        }

        [Fact]
        public void RespawnRewindsTheChestsOpenedAndNpcsRescuedSinceTheCheckpoint()
        {
            Host.SpecialBrigade team = Host.BuildSpecialBrigade();
            CameraSystem.CameraSystem.Instance.Camera.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms>();
            Host.ObserveItems();
            Host.Build<NPCSystem>();
            Host.Build<RoomCoordinator>();
            MapElementNotifier notifier = Host.Build<MapElementNotifier>(n =>
            {
                n.NpcMapModule = new NpcMapModule();
                n.ChestMapModule = new ChestMapModule();
                n.gameEventObserver = new GameEventObserver { subscribeToCheckPointActivation = true, subscribeToCheckPointRespawn = true };
            });
            Character[] chests = { Host.Build<Character>(null, "Chest1"), Host.Build<Character>(null, "Chest2") };
            ChestMapElement[] chestMarks = { OnMapLayer<ChestMapElement>("Mark1", 1.0f, c => c.chestCharacter = chests[0]), OnMapLayer<ChestMapElement>("Mark2", 2.0f, c => c.chestCharacter = chests[1]) };
            Npc miller = Host.Npc("Miller", Npc.State.READY);
            RespawnPoint checkpoint = Host.Build<RespawnPoint>(null, "Checkpoint1");
            // Two frames let the brigade, the camera rooms, the notifier and the checkpoint finish
            // starting up before triggers are sent.
            EngineLoop.RunFrames(2);
            Collider2D brigade = team.Characters[0].GetComponent<Collider2D>();

            // Chest1 opens before the checkpoint; Chest2 and Miller's rescue come after it. That
            // gives 2 opened chests and 1 rescued NPC.
            chests[0].SetDead(DeathType.NORMAL);
            checkpoint.gameObject.SendMessage("OnTriggerEnter2D", brigade);
            chests[1].SetDead(DeathType.NORMAL);
            miller.SetState(Npc.State.QUEST);
            Assert.Equal(2, notifier.ChestMapModule.GetOpenedChestCount());
            Assert.Equal(1, notifier.NpcMapModule.GetRescuedNpcCount());

            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            // Only what happened after the checkpoint is undone: chests go 2 → 1 and rescued NPCs
            // go 1 → 0.
            Assert.Equal(1, notifier.ChestMapModule.GetOpenedChestCount());
            Assert.Equal(0, notifier.NpcMapModule.GetRescuedNpcCount());
        }
    }
}
