/*
 * Exercises the portal feature in a freshly reset world. The tests cover warming up portal
 * destinations and travelling to another scene, loading saved lock flags into the portal system,
 * and the player-driven flow that opens the book, pages through destinations and closes it. Each
 * test builds its systems and components through Host and runs EngineLoop frames so they
 * initialise. It then drives them by direct calls or by pad input through Host.Pad, and asserts on
 * PortalSystem.Instance and the portal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Storybook.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so the constructor
    /// and Dispose bracket every test with a world reset.
    /// </summary>
    public class PortalsTests : IDisposable
    {
        public PortalsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
            // Input is cleared only on teardown, because the controller test sets pad buttons and
            // an axis through Host.Pad.
            Host.ResetInput();
        }

        /// <summary>
        /// The same id serves as both location id and name id. A null scene leaves sceneName unset,
        /// which is the case for A, B and C in the first test, while D names the Hills scene.
        /// </summary>
        private static PortalLocationInfo Location(string id, bool locked, string scene = null)
        {
            return new PortalLocationInfo { locationId = new ObjectId(id), locationNameId = new ObjectId(id), locked = locked, sceneName = scene };
        }

        /// <summary>
        /// Builds a Book-type portal for the location, pointing at a respawn point placed at (x, 1,
        /// 0). After the first frame the first test reads that position back from the shared
        /// location entry, so portal B at x = 30 yields (30, 1, 0).
        /// </summary>
        private static Portal BuildPortal(string location, float x)
        {
            RespawnPoint respawn = Host.Build<RespawnPoint>(null, "Respawn" + location);
            respawn.transform.position = new Vector3(x, 1.0f, 0.0f);
            return Host.Build<Portal>(p =>
            {
                p.portalType = new ObjectId("Book");
                p.associatedLocationId = new ObjectId(location);
                p.respawnPoint = respawn;
            }, "Portal" + location);
        }

        /// <summary>
        /// The Book list holds A, B, C (locked) and D (scene Hills). From portal A, browsing must
        /// give B first, then skip C and give D, and travelling to D must make Hills the active
        /// scene.
        /// </summary>
        [Fact]
        public void J38_PortalWarmsUpBrowsesUnlockedDestinationsAndTravelsToAnotherScene()
        {
            // These boot, fader, save, game state and respawn systems are the singletons the scene
            // travel at the end relies on.
            CoreFlowTests.BuildLoadingBoot();
            Host.BuildFaders();
            Host.BuildSaveSystem();
            Host.Build<GameState>();
            Host.Build<MainRespawnSystem>();
            Host.Build<PortalSystem>(s =>
            {
                s.savableObject = s.gameObject.AddComponent<SavableObject>();
                s.savableObject.savableUID = new SavableUID();
                s.portalTypeLocationList = new List<PortalTypeLocation> { new PortalTypeLocation { portalTypeId = new ObjectId("Book"),
                    portalLocationList = new List<PortalLocationInfo> { Location("A", false), Location("B", false), Location("C", true), Location("D", false, "Hills") } } };
            });
            Portal portalA = BuildPortal("A", 5.0f);
            Portal portalB = BuildPortal("B", 30.0f);
            Host.Build<RoomCoordinator>();
            GameObject brigadeObject = new GameObject("Brigade");
            brigadeObject.SetActive(false);
            Brigade brigade = brigadeObject.AddComponent<Brigade>();
            // Registers what loading Hills creates, so the scene change started by GoToDestination
            // has content to load.
            SceneManager.SetSceneContent("Hills", () => new GameObject("HillsRoot"));
            // One frame lets every portal start and write its respawn position into the
            // PortalSystem entry for its location.
            EngineLoop.RunFrame();

            // Warmed up: each portal wrote its respawn position into the shared location entry.
            Assert.Equal(new Vector3(30.0f, 1.0f, 0.0f), PortalSystem.Instance.GetPortalLocation(new ObjectId("Book"), new ObjectId("B")).position);
            // The first destination offered from portal A is B, not A's own entry.
            portalA.SetFirstDestination();
            Assert.Equal(new ObjectId("B"), portalA.GetCurrentDestination().locationId);
            // Advancing from B passes over C, which is locked, and lands on D.
            portalA.SetNextDestinationCurrent();
            PortalLocationInfo destination = portalA.GetCurrentDestination();
            Assert.Equal(new ObjectId("D"), destination.locationId);

            // The coordinator is created directly and given the inactive brigade. It then travels
            // to D's stored position and scene name.
            PortalRespawnCoordinator travel = new PortalRespawnCoordinator();
            travel.InitRespawnCoordinator(brigade);
            travel.GoToDestination(destination.position, destination.sceneName);
            // RunUntil keeps running frames until the condition holds, because the scene load
            // completes over several frames.
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Hills"));
        }

        /// <summary>
        /// Checks that a save written when the Book list had one entry still loads after B was
        /// added. Also checks that entering the game exit state puts the loaded flag back to its
        /// inspector value.
        /// </summary>
        [Fact]
        public void PortalSystemLoadsASaveMadeBeforeALocationWasAddedAndStillResetsOnGameExit()
        {
            SaveSystem saves = Host.BuildSaveSystem();
            GameState gameState = Host.Build<GameState>();
            SavableUID uid = Host.NewUid();
            // Each list in the save holds a single entry, as if written when only A existed: A
            // unlocked and marked last used.
            PortalSystem.PortalSystemSaveData saved = new PortalSystem.PortalSystemSaveData { savableUID = uid };
            saved.locationLockedList.Add(false);
            saved.locationLastUsedList.Add(true);
            // Writes to the Checkpoint section under the uid that the portal system's savable
            // object uses below, which is how the loaded system finds this data.
            saves.WriteSavableSection(saved, new ObjectId("Checkpoint"));
            Host.Build<PortalSystem>(s =>
            {
                // Both A and B are locked in the inspector, so the assertion on A can only pass if
                // the saved false was applied.
                s.savableObject = Host.Savable(uid);
                s.portalTypeLocationList = new List<PortalTypeLocation> { new PortalTypeLocation { portalTypeId = new ObjectId("Book"),
                    portalLocationList = new List<PortalLocationInfo> { Location("A", true), Location("B", true) } } };
            });
            EngineLoop.RunFrame();

            // The saved flag reaches A; B, added after the save, keeps its inspector value.
            Assert.False(PortalSystem.Instance.GetPortalLocation(new ObjectId("Book"), new ObjectId("A")).locked);
            Assert.True(PortalSystem.Instance.GetPortalLocation(new ObjectId("Book"), new ObjectId("B")).locked);
            // After the exit state and a frame, A is locked again, matching its inspector value
            // rather than the save.
            gameState.SetGameExitState();
            EngineLoop.RunFrame();
            Assert.True(PortalSystem.Instance.GetPortalLocation(new ObjectId("Book"), new ObjectId("A")).locked);
        }

        /// <summary>
        /// Walks the whole interaction. The brigade enters the portal area and presses Interaction,
        /// the book opens on B with A now unlocked, a positive page axis moves to C, and
        /// PortalClose closes the portal.
        /// </summary>
        [Fact]
        public void PortalControllerOpensTheBookOnInteractionBrowsesItsDestinationsAndClosesIt()
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade();
            // Registering the brigade under the reference id "Brigade" lets the controller resolve
            // it through brigadeRefId.
            b.Brigade.sceneReferenceName = new ObjectId("Brigade");
            SceneReferenceSystem.Instance.RegisterObject(b.Brigade);
            Host.Build<LocalizationSystem>();
            Host.Build<PortalSystem>(s =>
            {
                s.savableObject = s.gameObject.AddComponent<SavableObject>();
                s.savableObject.savableUID = new SavableUID();
                s.portalTypeLocationList = new List<PortalTypeLocation> { new PortalTypeLocation { portalTypeId = new ObjectId("Book"),
                    portalLocationList = new List<PortalLocationInfo> { Location("A", true), Location("B", false), Location("C", false) } } };
            });
            Portal portal = BuildPortal("A", 5.0f);
            BuildPortal("B", 30.0f);
            BuildPortal("C", 60.0f);
            Host.Build<RoomCoordinator>();
            // These Closed and Open animator ids are used by the controller and also as the
            // PortalAnimation state that shows the UI.
            ObjectId closed = new ObjectId("Closed", ObjectId.Usage.Animator), open = new ObjectId("Open", ObjectId.Usage.Animator);
            Animator book = Host.At("Book", 5.0f).AddComponent<Animator>();
            book.AddState("Closed");
            book.AddState("Open");
            // The book animator moves between Closed and Open only through the IsOpen parameter,
            // which PortalAnimation sets through bookOpenParam.
            book.AddTransition("Closed", "Open", "IsOpen", AnimatorConditionMode.If);
            book.AddTransition("Open", "Closed", "IsOpen", AnimatorConditionMode.IfNot);
            // The next and prev indicators are plain objects whose activeSelf shows which page
            // arrows the UI displays.
            GameObject next = Host.At("Next", 6.0f), prev = Host.At("Prev", 4.0f);
            PortalUI ui = Host.Build<PortalUI>(u =>
            {
                u.portal = portal;
                u.indicatorNext = next;
                u.indicatorPrev = prev;
                u.indicatorExit = Host.At("Exit", 5.0f).AddComponent<TMPro.TextMeshPro>();
                u.locationName = Host.At("Name", 5.0f).AddComponent<TMPro.TextMeshPro>();
                u.exitStringId = new ObjectId("Exit");
            });
            PortalAnimation animation = Host.Build<PortalAnimation>(a =>
            {
                a.portalAnimator = book;
                a.portal = portal;
                a.portalUI = ui;
                a.bookOpenParam = new ObjectId("IsOpen", ObjectId.Usage.Animator);
                a.destinationParam = new ObjectId("Destination", ObjectId.Usage.Animator);
                a.prevDestinationParam = new ObjectId("Prev", ObjectId.Usage.Animator);
                a.TurnPageLeftParam = new ObjectId("Left", ObjectId.Usage.Animator);
                a.TurnPageRightParam = new ObjectId("Right", ObjectId.Usage.Animator);
                a.showUIStateId = open;
            });
            BoxCollider2D area = Host.At("PortalArea", 5.0f).AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            Animator icon = Host.At("Icon", 5.0f, 1.0f).AddComponent<Animator>();
            EnteringAreaBehaviour entering = area.gameObject.AddComponent<EnteringAreaBehaviour>();
            // One animator stands in for every platform's interaction icon, so the icon exists
            // whichever platform the input reports.
            entering.interactionIcon = new InteractionIcon { HUDSoundComponentId = new ObjectId(), iconInteractionKeyboard = icon, iconInteractionPS4 = icon, iconInteractionXBOX = icon, iconInteractionSWITCH = icon, iconStop = icon };
            Host.Build<PortalController>(c =>
            {
                c.enteringAreaBehaviour = entering;
                c.portal = portal;
                c.portalAnimation = animation;
                c.brigadeRefId = new ObjectId("Brigade");
                c.animationClosedId = closed;
                c.animationOpenId = open;
            });
            // The first frame lets every component start before any contact or input is sent.
            EngineLoop.RunFrame();

            // Simulates the brigade formation's collider entering the portal area trigger.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, b.Manager.GetFormationReference().GetComponent<Collider2D>());
            // The Interaction button is held for exactly one frame and then released.
            Host.Pad.SetButton(InputConsts.Action.Interaction, true);
            EngineLoop.RunFrame();
            Host.Pad.SetButton(InputConsts.Action.Interaction, false);
            // The closed book opens on the first destination, its own location now unlocked, the brigade's actions locked.
            Assert.True(portal.IsPortalOpen());
            Assert.False(PortalSystem.Instance.GetPortalLocation(new ObjectId("Book"), new ObjectId("A")).locked);
            Assert.Equal(new ObjectId("B"), portal.GetCurrentDestination().locationId);
            // On the first destination the next arrow is shown and the prev arrow hidden, once the
            // animator has reached Open.
            Assert.True(Host.RunUntil(() => animation.IsCurrentAnimation(open) && next.activeSelf && !prev.activeSelf));

            // A positive page axis pages forward. The test waits for the destination to leave B,
            // then checks that it became C.
            Host.Pad.SetAxis(InputConsts.Action.PortalSelectPage, 1.0f);
            Assert.True(Host.RunUntil(() => portal.GetCurrentDestination().locationId != new ObjectId("B")));
            Assert.Equal(new ObjectId("C"), portal.GetCurrentDestination().locationId);
            // Releasing the axis stops further paging before the book is closed.
            Host.Pad.SetAxis(InputConsts.Action.PortalSelectPage, 0.0f);

            Host.Pad.SetButton(InputConsts.Action.PortalClose, true);
            EngineLoop.RunFrame();
            Host.Pad.SetButton(InputConsts.Action.PortalClose, false);
            Assert.False(portal.IsPortalOpen());
        }
    }
}
