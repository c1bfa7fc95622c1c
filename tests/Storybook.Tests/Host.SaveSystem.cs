/*
 * Builds the save system's boot for a test: fixed ids for the settings slot, the gameplay slots,
 * the checkpoint and the slot-info sections, helpers that make savable objects with fresh random
 * UIDs, and BootSaveSystem, which creates the systems in scene order and then pumps frames until
 * the settings loader has asked for settings and the save system is idle. RunUntilSaved is that
 * polling loop, public so a test can also wait on disk work. SlotFile builds the path under the
 * persistent data folder that matches the "Saves" directory the config names.
 */
using System;
using System.IO;
using UnityEngine;

namespace Storybook.Tests
{
    /// <summary>The save system's boot objects as a first scene holds them, over a folder of the test's own.</summary>
    internal static partial class Host
    {
        /// <summary>
        /// BootSaveSystem writes these ids into the save config and slot-info record, so tests can
        /// address the same slots and sections through them.
        /// </summary>
        public static readonly ObjectId SettingsSlot = new ObjectId("Settings");
        public static readonly ObjectId SettingsSection = new ObjectId("SettingsSection");
        public static readonly ObjectId Slot0 = new ObjectId("Slot0");
        public static readonly ObjectId Slot1 = new ObjectId("Slot1");
        public static readonly ObjectId Checkpoint = new ObjectId("Checkpoint");
        public static readonly ObjectId InfoSlot = new ObjectId("SlotInfo");

        public static SavableUID NewUid()
        {
            SavableUID uid = new SavableUID();
            // A new Guid on each call gives every savable its own id.
            Set(uid, "uidAsByteArray", Guid.NewGuid().ToByteArray());
            return uid;
        }

        public static SavableObject Savable(SavableUID uid, string name = "Savable")
        {
            SavableObject savable = new GameObject(name).AddComponent<SavableObject>();
            savable.savableUID = uid;
            savable.subscribeToSaveGameEvent = true;
            return savable;
        }

        /// <summary>
        /// GameState, the game time and sector systems that the slot summary reads, the options,
        /// then SaveSystem, SaveSystemInitUtil, GameSettingsLoader and the system dialog's
        /// SystemDialogAssigner; runs frames until the save system is set up.
        /// </summary>
        public static SaveSystem BootSaveSystem(SavableUID infoUid, SavableUID optionsUid, out DialogUI dialog)
        {
            // The systems that the slot summary and options read are built before SaveSystem and
            // the loaders, so they already exist when those start.
            Build<GameState>();
            Build<PlatformSystem>();
            Build<CoroutineSystem>();
            Build<LevelSystem>();
            Build<LocalizationSystem>();
            Build<AudioSystem>();
            Build<GameTimeManager>();
            Build<SectorNameSystem>(s => Set(s, "gameEventObserver", new GameEventObserver()));
            Build<OptionsSystem>(o =>
            {
                Set(o, "m_audioOptions", o.gameObject.AddComponent<AudioOptions>());
                // The options' savable carries the caller's optionsUid, so a test can find the
                // options' saved data by it.
                o.savableObject = Savable(optionsUid, "OptionsSavable");
            });
            SaveSystem saveSystem = Build<SaveSystem>(s =>
            {
                // With SlotFile, Slot0's checkpoint resolves to
                // persistentDataPath/Saves/slot0/checkpoint.sav.
                StorybookSaveGameDataConfig config = new StorybookSaveGameDataConfig
                {
                    saveGameDir = "Saves",
                    settingsSlotConfig = new StorybookSaveGameDataConfig.IdDirectory { id = SettingsSlot, directory = "settings" },
                    settingsSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = SettingsSection, filename = "settings.sav" },
                    gameplaySlotConfigList = new System.Collections.Generic.List<StorybookSaveGameDataConfig.IdDirectory>
                    {
                        new StorybookSaveGameDataConfig.IdDirectory { id = Slot0, directory = "slot0" },
                        new StorybookSaveGameDataConfig.IdDirectory { id = Slot1, directory = "slot1" },
                    },
                    checkpointSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = Checkpoint, filename = "checkpoint.sav" },
                };
                Set(s, "m_storybookSaveGameDataConfig", config);
                // The slot-on-disk info has its own "info" directory and its own savable, keyed by
                // infoUid.
                Set(s, "m_slotOnDiskInfo", new SlotOnDiskInfo
                {
                    slotId = InfoSlot,
                    slotDirectory = "info",
                    slotOnDiskSectionId = new ObjectId("SlotInfoSection"),
                    slotOnDiskFilename = "slotinfo.sav",
                    savableObject = Savable(infoUid, "SlotInfoSavable"),
                });
                Set(s, "m_errorTextId", new ErrorTextID());
            });
            Build<SaveSystemInitUtil>(u => Set(u, "m_saveSystem", saveSystem));
            GameSettingsLoader gameSettingsLoader = Build<GameSettingsLoader>();
            dialog = Build<DialogUI>(name: "SystemDialog");
            dialog.gameObject.SetActive(false);
            // A local copy is needed because a lambda cannot capture an out parameter.
            DialogUI systemDialog = dialog;
            Build<SystemDialogAssigner>(a => Set(a, "m_systemDialog", systemDialog));
            // The private flag is read through Get and compared boxed with Equals(true); both it
            // and an idle save system must hold.
            RunUntilSaved(() => Get(gameSettingsLoader, "m_settingsRequested").Equals(true) && !saveSystem.IsSystemBusy());
            return saveSystem;
        }

        /// <summary>
        /// Runs frames until the condition holds, giving the save system's worker thread real time
        /// between frames as a running game does; false when it never does.
        /// </summary>
        public static bool RunUntilSaved(Func<bool> condition)
        {
            // At most 500 frames, each preceded by a 2 ms sleep (about one second of sleep in
            // all). If the condition already holds, no frame runs.
            for (int i = 0; i < 500 && !condition(); i++)
            {
                System.Threading.Thread.Sleep(2);
                EngineLoop.RunFrame();
            }
            // The condition is checked once more so the result reflects the last frame; false
            // means all 500 frames passed without it holding.
            return condition();
        }

        public static string SlotFile(string slotDir, string file)
        {
            // For example, SlotFile("slot1", "checkpoint.sav") gives
            // persistentDataPath/Saves/slot1/checkpoint.sav.
            return Path.Combine(Application.persistentDataPath, "Saves", slotDir, file);
        }
    }
}
