using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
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
            English();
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

        /// <summary>Text boot: the platform icons and an English locale with no file of its own.</summary>
        private static void English()
        {
            Host.Build<TextPlatformIconsSytem>();
            if (LocalizationSystem.Instance == null)
            {
                Host.Build<LocalizationSystem>();
            }
            LocalizationSystem.Instance.AllLocalizations = new List<LocalizationData> { new LocalizationData { language = SystemLanguage.English, fileName = "none.csv", items = new List<LocalizationItem>() } };
            LocalizationSystem.Instance.SetCurrentLocale(SystemLanguage.English);
        }

        private static TextMeshLocalizer Text(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<TMPro.TextMeshProUGUI>();
            return go.AddComponent<TextMeshLocalizer>();
        }

        private static TutorialUI_DB Tutorial(string id, string unlockedBy)
        {
            TutorialUI_DB tutorial = ScriptableObject.CreateInstance<TutorialUI_DB>();
            Host.Set(tutorial, "m_uniqueId", new ObjectId(id));
            Host.Set(tutorial, "m_unlockedById", new ObjectId(unlockedBy));
            Host.Set(tutorial, "m_name", new ObjectId(id + ".name"));
            Host.Set(tutorial, "m_description", new ObjectId(id + ".text"));
            StreamingAssetReference video = new StreamingAssetReference();
            Host.Set(video, "m_relativePath", id + ".mp4");
            Host.Set(tutorial, "m_tutorialVideo", video);
            return tutorial;
        }

        /// <summary>The in-game menu's right half: a details page behind its cover.</summary>
        private static InGameMenuRightSelector DetailsSelector(out InGameDetailsPageViewController details)
        {
            GameObject page = new GameObject("Details");
            page.SetActive(false);
            Host.ViewAnimator(page);
            InGameDetailsPageViewController view = page.AddComponent<InGameDetailsPageViewController>();
            foreach (object part in new object[] { Host.Get(view, "m_heroDetails"), Host.Get(view, "m_skillDetails"), Host.Get(view, "m_npcDetails"), Host.Get(view, "m_tutorialDetails") })
            {
                Host.Set(part, "m_rootElement", new GameObject(part.GetType().Name));
            }
            InGameDetailsPageViewController.TutorialDetails tutorial = (InGameDetailsPageViewController.TutorialDetails)Host.Get(view, "m_tutorialDetails");
            tutorial.m_Name = Text("TutorialName");
            tutorial.m_previewPlayer = new GameObject("Video").AddComponent<BrinoTec.Video.VideoPlayerAdapter>();
            Host.Set(view, "m_lowerInfos", new GameObject("LowerInfos"));
            Host.Set(view, "m_tutorialLockedPanel", new GameObject("Locked"));
            Host.Set(view, "m_description", Text("Description"));
            GameObject scroll = new GameObject("Scroll");
            scroll.SetActive(false);
            ScrollAreaUI scrollArea = scroll.AddComponent<ScrollAreaUI>();
            Host.Set(scrollArea, "m_slider", scroll.AddComponent<UnityEngine.UI.Slider>());
            Host.Set(view, "m_descriptionScrollArea", scrollArea);
            details = view;
            return Host.Build<InGameMenuRightSelector>(s =>
            {
                Host.Set(s, "m_covePage", Host.Cover("RightCover"));
                InGameMenuPageSelector.ItToPage entry = new InGameMenuPageSelector.ItToPage();
                Host.Set(entry, "m_pageType", EInGameMenuPageTypes.eItemsDetail);
                Host.Set(entry, "m_page", view);
                Host.Set(s, "m_pages", new List<InGameMenuPageSelector.ItToPage> { entry });
            });
        }

        [Fact]
        public void TheTutorialListShowsThePickedTutorialOnTheDetailsPageOrItsLockedPanel()
        {
            Host.BuildMenuInputBoot();
            Host.Build<EventSystem>();
            Host.Build<ItemsStatusChangeListenerSystem>();
            English();
            Dialog seen = Host.Dialog("JumpDialog", "Hello", "Hero");
            Host.DialogSystem(seen);
            EngineLoop.RunFrame();
            Host.Set(seen, "mState", DialogState.Finished);
            CommonLockedItemsInfoUI_DB locked = ScriptableObject.CreateInstance<CommonLockedItemsInfoUI_DB>();
            Host.Set(locked, "m_lockedTutorialText", new ObjectId("Locked.name"));
            Host.Set(locked, "m_tutorialLockedDescriptionText", new ObjectId("Locked.text"));
            Host.Build<MenuDB>(m =>
            {
                Host.Set(m, "m_tutorialUIDB", new List<TutorialUI_DB> { Tutorial("Jump", "JumpDialog"), Tutorial("Dash", "DashDialog") });
                Host.Set(m, "m_commonLockedItemsUIDB", locked);
            });
            InGameMenuRightSelector selector = DetailsSelector(out InGameDetailsPageViewController details);

            GameObject root = new GameObject("Tutorials");
            root.SetActive(false);
            Host.ViewAnimator(root);
            TutorialViewController tutorials = root.AddComponent<TutorialViewController>();
            GameObject listObject = new GameObject("List");
            listObject.transform.SetParent(root.transform, false);
            TutorialItemsListUI list = listObject.AddComponent<TutorialItemsListUI>();
            List<ItemUI> rows = new List<ItemUI>();
            for (int i = 0; i < 2; i++)
            {
                GameObject row = new GameObject("Row" + i);
                row.SetActive(false);
                row.transform.SetParent(list.transform, false);
                TutorialListItemUI item = row.AddComponent<TutorialListItemUI>();
                Host.Set(item, "m_text", Text("RowText" + i));
                TutorialListItemSelectedEvent selected = new TutorialListItemSelectedEvent();
                selected.AddListener(tutorials.TutorialItemSelected);
                Host.Set(item, "OnSelectedEvent", selected);
                Host.Set(item, "OnDeselectEvent", new TutorialListItemSelectedEvent());
                row.SetActive(true);
                rows.Add(item);
            }
            Host.Set(list, "m_windowItemsList", rows);
            Host.Set(list, "m_selectionMarker", new GameObject("Marker"));
            Host.Set(tutorials, "m_itemList", list);
            Host.Set(tutorials, "m_selector", selector);
            root.SetActive(true);

            // Opening the list fills its rows and selects the first, whose details show at once.
            Assert.True(Host.RunUntil(() => details.gameObject.activeSelf && details.SelectedItemId == new ObjectId("Jump"), 2));
            Assert.Equal(new ObjectId("Jump.name"), ((TextMeshLocalizer)Host.Get(rows[0], "m_text")).TextId);
            Assert.Equal(new ObjectId("Locked.name"), ((TextMeshLocalizer)Host.Get(rows[1], "m_text")).TextId);
            InGameDetailsPageViewController.TutorialDetails shown = (InGameDetailsPageViewController.TutorialDetails)Host.Get(details, "m_tutorialDetails");
            Assert.Equal(EInGameMenuItemType.eTutorial, details.SelectedItemType);
            Assert.True(shown.m_rootElement.activeSelf && shown.m_Name.gameObject.activeSelf);
            Assert.Equal(new ObjectId("Jump.name"), shown.m_Name.TextId);
            Assert.EndsWith("Jump.mp4", shown.m_previewPlayer.url);
            Assert.Equal(new ObjectId("Jump.text"), ((TextMeshLocalizer)Host.Get(details, "m_description")).TextId);

            // Picking the locked one shows only the locked panel with the shared text.
            rows[1].Selected();
            Assert.True(Host.RunUntil(() => details.SelectedItemId == new ObjectId("Dash"), 2));
            Assert.True(((GameObject)Host.Get(details, "m_tutorialLockedPanel")).activeSelf);
            Assert.False(((GameObject)Host.Get(details, "m_lowerInfos")).activeSelf);
            Assert.False(shown.m_Name.gameObject.activeSelf || shown.m_previewPlayer.gameObject.activeSelf);
            Assert.Equal(new ObjectId("Locked.text"), ((TextMeshLocalizer)Host.Get(details, "m_description")).TextId);
        }

        [Fact]
        public void AnUnlockedSkillThatCannotBeBoughtShowsItsNoticeWhichClosesItself()
        {
            Host.Build<GameState>().SetGameState();
            Host.Build<GamePauseManager>();
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            English();
            ItemChangeStateObserver observer = Host.Build<ItemChangeStateObserver>();
            Sprite icon = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            SkillActionUI_DB granted = ScriptableObject.CreateInstance<SkillActionUI_DB>();
            Host.Set(granted, "m_id", new ObjectId("Dash"));
            Host.Set(granted, "m_smallIcon", icon);
            Host.Set(granted, "m_nameTextId", new ObjectId("Dash.name"));
            SkillActionUI_DB bought = ScriptableObject.CreateInstance<SkillActionUI_DB>();
            Host.Set(bought, "m_id", new ObjectId("Fire"));
            Host.Set(bought, "m_buyable", true);
            Host.Build<MenuDB>(m => Host.Set(m, "m_skillsActionsUIDB", new List<SkillActionUI_DB> { granted, bought }));

            GameObject go = new GameObject("SkillNotice");
            go.SetActive(false);
            Host.ViewAnimator(go);
            SkillUnlockedNotificationView view = go.AddComponent<SkillUnlockedNotificationView>();
            Host.Set(view, "m_closeDeltaTime", 0.2f);
            Host.Set(view, "m_objectText", Text("SkillName"));
            UnityEngine.UI.Image image = new GameObject("Icon").AddComponent<UnityEngine.UI.Image>();
            Host.Set(view, "m_image", image);
            Host.Build<SkillNoticeNotifierUI>(n => Host.Set(n, "m_skillUnlockedView", view));
            EngineLoop.RunFrame();

            observer.NotifyItemStateChanged(EChangingStatusItemType.eSkill, new ObjectId("Fire"));
            observer.NotifyItemStateChanged(EChangingStatusItemType.eNPC, new ObjectId("Dash"));
            Assert.False(go.activeSelf);
            observer.NotifyItemStateChanged(EChangingStatusItemType.eSkill, new ObjectId("Dash"));
            Assert.True(go.activeSelf);
            Assert.Same(icon, image.sprite);
            Assert.Equal(new ObjectId("Dash.name"), ((TextMeshLocalizer)Host.Get(view, "m_objectText")).TextId);
            Assert.True(Host.RunUntil(() => view.IsExiting, 30));
            Assert.True(Host.RunUntil(() => !go.activeSelf, 10));
        }
    }
}
