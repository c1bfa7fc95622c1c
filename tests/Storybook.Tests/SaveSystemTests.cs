/*
 * Tests the save system end to end against real files. Each test redirects
 * Application.persistentDataPath to a fresh temporary folder, boots the system with fixed uids,
 * and writes savable objects into the checkpoint section. Tests then poll with RunUntilSaved until
 * events fired, files exist and the system is no longer busy. A restart is simulated with
 * ResetWorld and Boot against the same folder, so the data read back comes only from disk. The
 * tests also cover corrupted, missing-space and too-short files, slot deletion, and the audio
 * options page saving through the settings file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using OperationMode = Storybook.SaveSystem.OperationMode;

namespace Storybook.Tests
{
    public class SaveSystemTests : IDisposable
    {
        /// <summary>
        /// The original path is captured when the instance is created, so Dispose can restore it
        /// after the test's temporary folder is gone.
        /// </summary>
        private readonly string m_oldPath = Application.persistentDataPath;
        /// <summary>
        /// Field initializers run once per test instance, so these uids stay the same across a
        /// simulated restart within one test. That lets reloaded data be found under the same ids.
        /// </summary>
        private readonly SavableUID m_infoUid = Host.NewUid();
        private readonly SavableUID m_optionsUid = Host.NewUid();
        private readonly SavableUID m_timeUid = Host.NewUid();
        private readonly SavableUID m_sectorUid = Host.NewUid();
        /// <summary>
        /// The dialog is filled by Boot's out parameter and replaced on every reboot.
        /// </summary>
        private DialogUI m_dialog;

        public SaveSystemTests()
        {
            Host.ResetWorld();
            // The "N" format gives 32 hex digits without hyphens, so each test gets its own folder
            // name.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "storybook-save-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            // The worker thread finishes its file before the world and the folder go.
            Host.RunUntilSaved(() => SaveSystem.Instance == null || !SaveSystem.Instance.IsSystemBusy());
            Host.ResetWorld();
            // The folder exists only if something was written. A recursive delete removes slot
            // folders and files together.
            if (Directory.Exists(Application.persistentDataPath))
            {
                Directory.Delete(Application.persistentDataPath, true);
            }
            Application.persistentDataPath = m_oldPath;
        }

        private SaveSystem Boot()
        {
            return Host.BootSaveSystem(m_infoUid, m_optionsUid, out m_dialog);
        }

        /// <summary>Two objects of different SavableData kinds in the checkpoint section; prepare copies the values in.</summary>
        private void WriteTwoObjects(float time, string sector)
        {
            // Each savable is registered under its fixed uid in the checkpoint section. The lambda
            // sets the value when the save prepares the data, not here.
            GameTimeManager.GameTimeManagerSaveState timeState = new GameTimeManager.GameTimeManagerSaveState();
            SectorNameSystem.SectorNameSystemSaveState sectorState = new SectorNameSystem.SectorNameSystemSaveState();
            Host.Savable(m_timeUid, "Time").InitAndRetrieveSavableData(timeState, Host.Checkpoint, () => timeState.playsessionTime = time);
            Host.Savable(m_sectorUid, "Sector").InitAndRetrieveSavableData(sectorState, Host.Checkpoint, () => sectorState.lastSectorNameId = new ObjectId(sector));
        }

        private static bool InfoSaved(SaveSystem saveSystem)
        {
            // The slot summary counts as written only when its file exists and the system is idle,
            // because the info file can be written after the slot event.
            return !saveSystem.IsSystemBusy() && File.Exists(Host.SlotFile("info", "slotinfo.sav"));
        }

        /// <summary>
        /// The same round trip runs once with blocking and once with async operations.
        /// </summary>
        [Theory]
        [InlineData(OperationMode.BLOCKING)]
        [InlineData(OperationMode.ASYNC)]
        public void SlotRoundTripsTwoObjectsThroughFilesAndKeepsItsSummary(OperationMode mode)
        {
            SaveSystem saveSystem = Boot();
            // The summary's sector name (Meadow) comes from SectorNameSystem and is separate from
            // the sector savable's value (Cave).
            SectorNameSystem.Instance.UnlockSectorName(new ObjectId("Meadow"));
            WriteTwoObjects(12.5f, "Cave");
            List<ObjectId> saved = new List<ObjectId>();
            saveSystem.SubscribeToSlotSavedEvent((slot, message) => saved.Add(slot));

            saveSystem.SaveSlot(Host.Slot0, new SaveGameMessage(), mode);
            Assert.True(Host.RunUntilSaved(() => saved.Contains(Host.Slot0) && InfoSaved(saveSystem)));
            // Play time is read after the save, so it is an upper bound for the play-session time
            // recorded in the summary.
            float playTime = GameTimeManager.Instance.GetPlaySessionTime();
            Assert.DoesNotContain(Debug.Logs, l => l.type == LogType.Error);
            Assert.True(File.Exists(Host.SlotFile("slot0", "checkpoint.sav")));

            // Resetting and booting again drops all in-memory state, so the checks below read only
            // what the files hold.
            Host.ResetWorld();
            saveSystem = Boot();
            Assert.True(saveSystem.IsSlotSaved(Host.Slot0) && saveSystem.IsSectionSaved(Host.Slot0, Host.Checkpoint));
            Assert.False(saveSystem.IsSlotSaved(Host.Slot1));
            Assert.Equal(new ObjectId("Meadow"), saveSystem.SectorNameId(Host.Slot0));
            Assert.InRange(saveSystem.PlaysessionTime(Host.Slot0), 0.01f, playTime);
            // The creation date must be positive, and the modification date can't be earlier than
            // the creation date.
            Assert.True(saveSystem.DateCreatedInTicks(Host.Slot0) > 0 && saveSystem.DateModifiedInTicks(Host.Slot0) >= saveSystem.DateCreatedInTicks(Host.Slot0));
            Assert.Equal(SaveSystem.SaveSystemVersion.SSV_1, saveSystem.GetSaveSystemVersion(Host.Slot0));

            SaveGameMessage loadMessage = new SaveGameMessage();
            bool loaded = false;
            saveSystem.SubscribeToSlotLoadEvent((slot, message) => loaded = slot == Host.Slot0);
            saveSystem.LoadSlot(Host.Slot0, loadMessage, mode);
            Assert.True(Host.RunUntilSaved(() => loaded));
            Assert.Equal(SaveResultCode.NO_ERROR, loadMessage.GetResultCode());
            Assert.True(saveSystem.IsCurrentGameplayLoaded() && saveSystem.GetCurrentGameplaySlotId() == Host.Slot0);

            // Reading back with fresh state objects under the same uids must return the values
            // written before the restart: 12.5 and Cave.
            var time = (GameTimeManager.GameTimeManagerSaveState)Host.Savable(m_timeUid).InitAndRetrieveSavableData(new GameTimeManager.GameTimeManagerSaveState(), Host.Checkpoint);
            var sector = (SectorNameSystem.SectorNameSystemSaveState)Host.Savable(m_sectorUid).InitAndRetrieveSavableData(new SectorNameSystem.SectorNameSystemSaveState(), Host.Checkpoint);
            Assert.Equal(12.5f, time.playsessionTime);
            Assert.Equal(new ObjectId("Cave"), sector.lastSectorNameId);
        }

        [Fact]
        public void SlotSaveWithNothingWrittenStillEndsAndFreesTheSystem()
        {
            // A slot save with no savable objects registered must still raise the saved event and
            // leave the system idle.
            SaveSystem saveSystem = Boot();
            List<ObjectId> saved = new List<ObjectId>();
            saveSystem.SubscribeToSlotSavedEvent((slot, message) => saved.Add(slot));

            saveSystem.SaveSlot(Host.Slot1, new SaveGameMessage(), OperationMode.ASYNC);
            Assert.True(Host.RunUntilSaved(() => saved.Contains(Host.Slot1) && !saveSystem.IsSystemBusy()));
        }

        [Fact]
        public void SectionSaveInCurrentSlotUpdatesTheSummaryAndDeleteRemovesTheSlot()
        {
            SaveSystem saveSystem = Boot();
            // Index 1 is the current slot, which the assertions below identify as Slot1.
            saveSystem.SetCurrentGameplaySlotByIndex(1);
            WriteTwoObjects(3.0f, "Hill");
            SaveGameMessage message = new SaveGameMessage();
            List<ObjectId> sections = new List<ObjectId>();
            saveSystem.SubscribeToSectionSavedEvent((slot, section, m) => sections.Add(slot));

            // In blocking mode the section file and the success state exist as soon as the call
            // returns. The summary is polled separately.
            saveSystem.SaveSectionInCurrentSlot(Host.Checkpoint, message, OperationMode.BLOCKING);
            Assert.Equal(SaveGameOperationState.SaveOperationSucceed, message.GetOperationState());
            Assert.Contains(Host.Slot1, sections);
            Assert.True(File.Exists(Host.SlotFile("slot1", "checkpoint.sav")));
            Assert.True(Host.RunUntilSaved(() => InfoSaved(saveSystem)));
            Assert.True(saveSystem.IsSectionSaved(Host.Slot1, Host.Checkpoint));
            Assert.True(saveSystem.DateCreatedInTicks(Host.Slot1) > 0);

            List<ObjectId> deleted = new List<ObjectId>();
            saveSystem.SubscribeToSlotDeletedEvent((slot, m) => deleted.Add(slot));
            // An async delete with a null message leaves the system busy right after the call.
            saveSystem.DeleteSlot(Host.Slot1, null, OperationMode.ASYNC);
            Assert.True(saveSystem.IsSystemBusy());
            Assert.True(Host.RunUntilSaved(() => deleted.Contains(Host.Slot1) && !saveSystem.IsSystemBusy()));
            // The delete removes the slot folder, the saved flag, the current-slot selection and
            // the readable section data.
            Assert.False(Directory.Exists(Path.GetDirectoryName(Host.SlotFile("slot1", "x"))));
            Assert.False(saveSystem.IsSlotSaved(Host.Slot1));
            Assert.True(saveSystem.GetCurrentGameplaySlotId().IsInvalid());
            Assert.Null(saveSystem.ReadSavableSection(m_timeUid.GetGuid(), Host.Checkpoint));
        }

        [Fact]
        public void SaveErrorsShowTheSystemDialogAndConfirmRunsTheRecovery()
        {
            SaveSystem saveSystem = Boot();
            WriteTwoObjects(1.0f, "Hill");
            // The save message can be null.
            saveSystem.SaveSlot(Host.Slot0, null, OperationMode.BLOCKING);
            Assert.True(Host.RunUntilSaved(() => InfoSaved(saveSystem)));
            string file = Host.SlotFile("slot0", "checkpoint.sav");
            byte[] bytes = File.ReadAllBytes(file);
            // XOR with 0x20 flips one bit in the second-last byte. That is enough for the load to
            // report CORRUPTED.
            bytes[bytes.Length - 2] ^= 0x20;
            File.WriteAllBytes(file, bytes);

            SaveGameMessage message = new SaveGameMessage();
            bool loaded = false;
            saveSystem.SubscribeToSlotLoadEvent((slot, m) => loaded = true);
            saveSystem.LoadSlot(Host.Slot0, message, OperationMode.BLOCKING);
            Assert.Equal(SaveResultCode.CORRUPTED, message.GetResultCode());
            Assert.False(loaded);
            // A corrupted load raises no load event and shows the system dialog.
            Assert.True(m_dialog.gameObject.activeSelf && DialogUI.HasDialogActive);

            // Confirming runs the recovery, which removes the Saves folder and with it slot0.
            m_dialog.OnConfirmedEvent.Invoke();
            Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "Saves")));
            Assert.False(saveSystem.IsSlotSaved(Host.Slot0));

            // No space (the slot folder can't be made) shows the dialog; confirming saves again.
            string slot1Dir = Path.GetDirectoryName(Host.SlotFile("slot1", "x"));
            Directory.CreateDirectory(Path.GetDirectoryName(slot1Dir));
            // A one-byte file sits where the slot folder should be created, so creating the folder
            // fails.
            File.WriteAllBytes(slot1Dir, new byte[1]);
            List<ObjectId> saveErrors = new List<ObjectId>();
            saveSystem.SubscribeToSaveSlotErrorEvent((slot, m) => saveErrors.Add(slot));
            // The dialog is hidden first, so seeing it active afterwards proves this save error
            // showed it.
            m_dialog.gameObject.SetActive(false);
            WriteTwoObjects(1.0f, "Hill");
            // The same message from the corrupted load is reused. Its result code is replaced by
            // NO_SPACE.
            saveSystem.SaveSlot(Host.Slot1, message, OperationMode.BLOCKING);
            Assert.Equal(SaveResultCode.NO_SPACE, message.GetResultCode());
            Assert.True(m_dialog.gameObject.activeSelf);
            // The blocking file is removed before confirming, so the save that follows can create
            // the folder.
            File.Delete(slot1Dir);
            m_dialog.OnConfirmedEvent.Invoke();
            Assert.True(Host.RunUntilSaved(() => File.Exists(Host.SlotFile("slot1", "checkpoint.sav")) && !saveSystem.IsSystemBusy()));
            // The save-error event fired exactly once, for Slot1, even though the save ran a
            // second time.
            Assert.Equal(new[] { Host.Slot1 }, saveErrors);
            Assert.True(saveSystem.IsSlotSaved(Host.Slot1));

            // A file shorter than its hash is a serialization error and shows no dialog.
            m_dialog.gameObject.SetActive(false);
            WriteTwoObjects(1.0f, "Hill");
            saveSystem.SaveSlot(Host.Slot0, null, OperationMode.BLOCKING);
            Assert.True(Host.RunUntilSaved(() => !saveSystem.IsSystemBusy()));
            // Four bytes replace the checkpoint file.
            File.WriteAllBytes(file, new byte[4]);
            saveSystem.LoadSlot(Host.Slot0, message, OperationMode.BLOCKING);
            Assert.Equal(SaveResultCode.SERIALIZATION_ERROR, message.GetResultCode());
            // A serialization error leaves the dialog hidden.
            Assert.False(m_dialog.gameObject.activeSelf);
        }

        /// <summary>
        /// Reads the current volume of the named FMOD bus through its out parameter.
        /// </summary>
        private static float BusVolume(string path)
        {
            float volume;
            FMODUnity.RuntimeManager.GetBus(path).getVolume(out volume);
            return volume;
        }

        /// <summary>
        /// Builds the audio page with two sliders, each carrying an ItemUI, and sets its private
        /// subtitle toggle, nav bar and item selector by reflection.
        /// </summary>
        private static InGameAudioOptionsPage BuildAudioPage()
        {
            GameObject root = new GameObject("AudioPage");
            Slider Slider(string name)
            {
                GameObject go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(root.transform);
                go.AddComponent<ItemUI>();
                return go.AddComponent<Slider>();
            }
            Slider sfx = Slider("Sfx");
            Slider music = Slider("Music");
            return Host.Build<InGameAudioOptionsPage>(p =>
            {
                Host.Set(p, "m_sfxSlider", sfx);
                Host.Set(p, "m_musicSlider", music);
                Host.Set(p, "m_subtitleItem", Host.Build<ToggleItemUI>(t => Host.Set(t, "m_toggleSwitchItem", new GameObject("Switch", typeof(RectTransform)))));
                Host.Set(p, "m_navBar", new GameObject("NavBar"));
                Host.Set(p, "m_selector", Host.Build<ItemSelectorUI>(i => Host.Set(i, "m_manageInputInternally", false)));
            });
        }

        [Fact]
        public void AudioPageConfirmKeepsSettingsAcrossARestartAndCancelRestores()
        {
            Boot();
            AudioOptions options = OptionsSystem.Instance.MyAudioOptions;
            InGameAudioOptionsPage page = BuildAudioPage();
            // The page's private controls are read back so the test can drive them as a player
            // would.
            Slider sfx = (Slider)Host.Get(page, "m_sfxSlider");
            Slider music = (Slider)Host.Get(page, "m_musicSlider");
            ToggleItemUI subtitles = (ToggleItemUI)Host.Get(page, "m_subtitleItem");

            // Moving the slider changes the SFX bus right away, before any confirm. Cancelling
            // restores 1.0 in the options, the slider and the bus.
            sfx.value = 0.25f;
            Assert.Equal(0.25f, BusVolume("bus:/SFX"));
            page.OptionsCancel();
            Assert.Equal(1.0f, options.SfxVolume);
            Assert.Equal(1.0f, sfx.value);
            Assert.Equal(1.0f, BusVolume("bus:/SFX"));

            music.value = 0.4f;
            // Switching the subtitles off and then on leaves them on when the page is confirmed.
            subtitles.Value = false;
            subtitles.Value = true;
            page.OptionsConfirm();
            Assert.True(options.Subtitles);
            // Confirming writes the settings file. The test waits for it and for the slot summary
            // before restarting.
            Assert.True(Host.RunUntilSaved(() => File.Exists(Host.SlotFile("settings", "settings.sav")) && InfoSaved(SaveSystem.Instance)));

            // After a restart the music volume of 0.4 and the subtitles are read back from disk,
            // and the music bus is set to 0.4 again.
            Host.ResetWorld();
            Boot();
            options = OptionsSystem.Instance.MyAudioOptions;
            Assert.Equal(0.4f, options.MusicVolume);
            Assert.True(options.Subtitles);
            Assert.Equal(0.4f, BusVolume("bus:/Music"));
        }
    }
}
