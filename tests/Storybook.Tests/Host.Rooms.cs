using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

namespace Storybook.Tests
{
    internal static partial class Host
    {
        /// <summary>The main camera a level holds: ProCamera2D with its rooms, rails and cinematics, under CameraSystem.</summary>
        public static CameraSystem.CameraSystem BuildCamera()
        {
            GameObject main = new GameObject("MainCamera");
            ProCamera2D camera = main.AddComponent<ProCamera2D>();
            ProCamera2DRooms rooms = main.AddComponent<ProCamera2DRooms>();
            rooms.AddRoom(0.0f, 0.0f, 20.0f, 10.0f, 0.0f, id: "R0");
            rooms.AddRoom(40.0f, 0.0f, 20.0f, 10.0f, 0.0f, id: "R1");
            main.AddComponent<ProCamera2DRails>();
            main.AddComponent<ProCamera2DCinematics>();
            return Build<CameraSystem.CameraSystem>(c => { c.Camera = camera; c.MainCamera = main; });
        }

        /// <summary>A save system holding its game data config (no slot loaded), as the boot scene has it.</summary>
        public static SaveSystem BuildSaveSystem()
        {
            StorybookSaveGameDataConfig config = new StorybookSaveGameDataConfig
            {
                checkpointSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = new ObjectId("Checkpoint"), filename = "checkpoint.sav" },
            };
            return Build<SaveSystem>(s => Set(s, "m_storybookSaveGameDataConfig", config));
        }

        /// <summary>The brigade's body as the level's triggers see it.</summary>
        public static BoxCollider2D BuildBrigadeBody(float x = 0.0f)
        {
            GameObject body = At("Brigade", x);
            body.AddComponent<FormationReference>();
            return body.AddComponent<BoxCollider2D>();
        }

        /// <summary>A fader: a Spine skeleton holding the fade animations Fader plays.</summary>
        /// <summary>The effect system with its level and respawn faders, kept across loads.</summary>
        public static EffectSystem BuildFaders()
        {
            Fader level = BuildFader("LevelFader");
            Fader respawn = BuildFader("RespawnFader");
            EffectSystem effects = Build<EffectSystem>(e => { Set(e, "m_levelFader", level); Set(e, "m_respawnFader", respawn); });
            level.transform.SetParent(effects.transform);
            respawn.transform.SetParent(effects.transform);
            Object.DontDestroyOnLoad(effects.gameObject);
            return effects;
        }

        /// <summary>
        /// The brigade as the camera actions reach it: its scene reference, its formation manager and
        /// the formation reference the camera follows (kept inactive: no characters or formations).
        /// </summary>
        public static Brigade BuildBrigadeReference(string referenceName, float x)
        {
            GameObject root = new GameObject("Brigade");
            root.SetActive(false);
            GameObject reference = At("FormationReference", x, 0.0f, root.transform);
            FormationManager formations = root.AddComponent<FormationManager>();
            Set(formations, "m_formationGameObject", reference);
            Brigade brigade = root.AddComponent<Brigade>();
            brigade.sceneReferenceName = new ObjectId(referenceName);
            Set(brigade, "m_formationManager", formations);
            SceneReferenceSystem.Instance.RegisterObject(brigade);
            return brigade;
        }

        public static GameEventObserver Observer(bool checkpoint, bool quick)
        {
            return new GameEventObserver
            {
                subscribeToCheckPointActivation = checkpoint, subscribeToCheckPointRespawn = checkpoint,
                subscribeToQuickRespawnActivation = quick, subscribeToQuickRespawnRespawn = quick,
            };
        }
    }
}
