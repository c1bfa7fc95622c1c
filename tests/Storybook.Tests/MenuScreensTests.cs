using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    /// <summary>The remaining menu screens: save slots, tutorial list with its details page.</summary>
    public class MenuScreensTests : IDisposable
    {
        private readonly string m_oldPath = Application.persistentDataPath;

        public MenuScreensTests()
        {
            Host.ResetWorld();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "storybook-slots-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            Host.RunUntilSaved(() => SaveSystem.Instance == null || !SaveSystem.Instance.IsSystemBusy());
            Host.ResetWorld();
            if (Directory.Exists(Application.persistentDataPath))
            {
                Directory.Delete(Application.persistentDataPath, true);
            }
            Application.persistentDataPath = m_oldPath;
        }

        private static SaveSlotUI Slot(int index)
        {
            return Host.Build<SaveSlotUI>(s =>
            {
                GameObject title = new GameObject("Title");
                title.AddComponent<TMPro.TextMeshProUGUI>();
                Host.Set(s, "m_title", title.AddComponent<TextMeshLocalizer>());
                Host.Set(s, "m_playTime", new GameObject("Time").AddComponent<TMPro.TextMeshProUGUI>());
                Host.Set(s, "m_saveSlotIdx", index);
                Host.Set(s, "m_firstLevelScene", "Intro");
                Host.Set(s, "m_emptySlotTextId", new ObjectId("Empty"));
            }, "Slot" + index);
        }

        private static ObjectId Title(SaveSlotUI slot)
        {
            return ((TextMeshLocalizer)Host.Get(slot, "m_title")).TextId;
        }

        [Fact]
        public void SaveSlotsShowTheirSaveStartANewGameContinueAndDelete()
        {
            SaveSystem saveSystem = Host.BootSaveSystem(Host.NewUid(), Host.NewUid(), out DialogUI _);
            SectorNameSystem.Instance.UnlockSectorName(new ObjectId("Meadow"));
            GameTimeManager.GameTimeManagerSaveState time = new GameTimeManager.GameTimeManagerSaveState();
            Host.Savable(Host.NewUid(), "Time").InitAndRetrieveSavableData(time, Host.Checkpoint, () => time.playsessionTime = 3.0f);
            saveSystem.SaveSlot(Host.Slot0, null, SaveSystem.OperationMode.BLOCKING);
            Assert.True(Host.RunUntilSaved(() => !saveSystem.IsSystemBusy() && File.Exists(Host.SlotFile("info", "slotinfo.sav"))));
            Host.Build<TextPlatformIconsSytem>();
            LocalizationSystem.Instance.AllLocalizations = new List<LocalizationData> { new LocalizationData { language = SystemLanguage.English, fileName = "none.csv", items = new List<LocalizationItem>() } };
            LocalizationSystem.Instance.SetCurrentLocale(SystemLanguage.English);
            SectorNameUI_DB meadow = ScriptableObject.CreateInstance<SectorNameUI_DB>();
            Host.Set(meadow, "m_sectorNameId", new ObjectId("Meadow"));
            Host.Set(meadow, "m_sectorNameTextId", new ObjectId("MeadowName"));
            Host.Build<MenuDB>(m => Host.Set(m, "m_sectorNameUIDB", new List<SectorNameUI_DB> { meadow }));
            Host.Build<FormationStartPointSystem>(f => { f.firstLevelName = "Forest"; f.savableObject = Host.Savable(Host.NewUid(), "Start"); });

            SaveSlotUI saved = Slot(0);
            SaveSlotUI empty = Slot(1);
            TMPro.TextMeshProUGUI savedTime = (TMPro.TextMeshProUGUI)Host.Get(saved, "m_playTime");
            Assert.Equal(new ObjectId("MeadowName"), Title(saved));
            Assert.True(savedTime.enabled);
            Assert.Matches(@"^\d\d:\d\d:\d\d$", savedTime.text);
            Assert.Equal(new ObjectId("Empty"), Title(empty));
            Assert.False(((TMPro.TextMeshProUGUI)Host.Get(empty, "m_playTime")).enabled);

            // An empty slot starts a new game on its index at the first level.
            int newGames = 0;
            empty.OnSaveSlotEmptyStart = () => newGames++;
            empty.StartSlot();
            empty.StartSlot();
            Assert.Equal(1, newGames);
            Assert.Equal(Host.Slot1, saveSystem.GetCurrentGameplaySlotId());
            Assert.Equal("Intro", Host.Get(LevelSystem.Instance, "mSceneToLoad"));

            // A saved slot loads and resumes at the start point's scene.
            int loads = 0;
            saved.OnSaveSlotLoadDone = () => loads++;
            saved.StartSlot();
            Assert.True(Host.RunUntilSaved(() => loads == 1 && !saveSystem.IsSystemBusy()));
            Assert.True(saveSystem.IsCurrentGameplayLoaded() && saveSystem.GetCurrentGameplaySlotId() == Host.Slot0);
            Assert.Equal("Forest", Host.Get(LevelSystem.Instance, "mSceneToLoad"));

            // Re-enabled, the selected slot deletes its save and reports itself empty.
            saved.gameObject.SetActive(false);
            saved.gameObject.SetActive(true);
            List<string> reports = new List<string>();
            saved.OnSaveSlotSelected = (index, isEmpty) => reports.Add(index + ":" + isEmpty);
            int deletes = 0;
            saved.OnSaveSlotDeleteDone = () => deletes++;
            empty.OnSaveSlotDeleteDone = () => deletes += 10;
            saved.Selected();
            saved.Delete();
            Assert.True(Host.RunUntilSaved(() => deletes > 0 && !saveSystem.IsSystemBusy()));
            Assert.Equal(1, deletes);
            Assert.Equal(new[] { "0:False", "0:True" }, reports);
            Assert.False(saveSystem.IsSlotSaved(Host.Slot0));
            Assert.Equal(new ObjectId("Empty"), Title(saved));
            Assert.False(savedTime.enabled);
        }
    }
}
