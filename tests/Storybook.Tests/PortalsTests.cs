using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Storybook.Tests
{
    public class PortalsTests : IDisposable
    {
        public PortalsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        private static PortalLocationInfo Location(string id, bool locked, string scene = null)
        {
            return new PortalLocationInfo { locationId = new ObjectId(id), locationNameId = new ObjectId(id), locked = locked, sceneName = scene };
        }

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

        [Fact]
        public void J38_PortalWarmsUpBrowsesUnlockedDestinationsAndTravelsToAnotherScene()
        {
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
            SceneManager.SetSceneContent("Hills", () => new GameObject("HillsRoot"));
            EngineLoop.RunFrame();

            // Warmed up: each portal wrote its respawn position into the shared location entry.
            Assert.Equal(new Vector3(30.0f, 1.0f, 0.0f), PortalSystem.Instance.GetPortalLocation(new ObjectId("Book"), new ObjectId("B")).position);
            portalA.SetFirstDestination();
            Assert.Equal(new ObjectId("B"), portalA.GetCurrentDestination().locationId);
            portalA.SetNextDestinationCurrent();
            PortalLocationInfo destination = portalA.GetCurrentDestination();
            Assert.Equal(new ObjectId("D"), destination.locationId);

            PortalRespawnCoordinator travel = new PortalRespawnCoordinator();
            travel.InitRespawnCoordinator(brigade);
            travel.GoToDestination(destination.position, destination.sceneName);
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Hills"));
        }
    }
}
