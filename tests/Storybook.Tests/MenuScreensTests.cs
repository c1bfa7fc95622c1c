/*
 * Builds menu screens in code as a scene would hold them and drives them with direct calls, pad
 * presses and engine frames. The screens are save slots, the in-game details page with tutorial,
 * NPC and brigade lists, a skill-unlock notice and the map page. Private fields are filled through
 * Host.Set and read back through Host.Get. Components are mostly added to inactive objects, so
 * their references are set before Unity runs their start-up. Each test points the persistent data
 * path at a fresh temporary folder. Dispose waits for saves, resets the world and input, deletes
 * the folder and restores the path.
 */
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
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the real path
        /// before the constructor replaces it, letting Dispose put it back.
        /// </summary>
        private readonly string m_oldPath = Application.persistentDataPath;

        public MenuScreensTests()
        {
            Host.ResetWorld();
            // A GUID in "N" format (32 hex digits, no dashes) gives each test instance its own
            // folder, so slot files written by one test cannot be found by another.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "storybook-slots-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            // Saves still in progress are waited out before the folder is deleted below. The null
            // check covers tests that never built a SaveSystem.
            Host.RunUntilSaved(() => SaveSystem.Instance == null || !SaveSystem.Instance.IsSystemBusy());
            Host.ResetBrigadeWorld();
            Host.ResetInput();
            // The folder exists only if something was written. The recursive delete removes the
            // slot files and any subfolders with it.
            if (Directory.Exists(Application.persistentDataPath))
            {
                Directory.Delete(Application.persistentDataPath, true);
            }
            Application.persistentDataPath = m_oldPath;
        }

        /// <summary>
        /// Each slot gets a localized title, a play-time text, its index, the scene a new game
        /// starts in and the text id shown when empty. Its object is named after the index, for
        /// example Slot0.
        /// </summary>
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

        /// <summary>
        /// Reading the title's text id shows which text the slot chose without rendering anything.
        /// </summary>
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
            // Registers a savable whose play-session time is set to 3 seconds, so the saved slot
            // has a play time to display.
            Host.Savable(Host.NewUid(), "Time").InitAndRetrieveSavableData(time, Host.Checkpoint, () => time.playsessionTime = 3.0f);
            saveSystem.SaveSlot(Host.Slot0, null, SaveSystem.OperationMode.BLOCKING);
            // The BLOCKING save above is followed by polling until the system is idle and the
            // slot-info file exists, because the file is what the slot UI reads.
            Assert.True(Host.RunUntilSaved(() => !saveSystem.IsSystemBusy() && File.Exists(Host.SlotFile("info", "slotinfo.sav"))));
            English();
            SectorNameUI_DB meadow = ScriptableObject.CreateInstance<SectorNameUI_DB>();
            Host.Set(meadow, "m_sectorNameId", new ObjectId("Meadow"));
            Host.Set(meadow, "m_sectorNameTextId", new ObjectId("MeadowName"));
            // MenuDB maps the unlocked sector Meadow to the text MeadowName, which is how the
            // saved slot's title is chosen.
            Host.Build<MenuDB>(m => Host.Set(m, "m_sectorNameUIDB", new List<SectorNameUI_DB> { meadow }));
            Host.Build<FormationStartPointSystem>(f => { f.firstLevelName = "Forest"; f.savableObject = Host.Savable(Host.NewUid(), "Start"); });

            SaveSlotUI saved = Slot(0);
            SaveSlotUI empty = Slot(1);
            TMPro.TextMeshProUGUI savedTime = (TMPro.TextMeshProUGUI)Host.Get(saved, "m_playTime");
            Assert.Equal(new ObjectId("MeadowName"), Title(saved));
            Assert.True(savedTime.enabled);
            // Only the hh:mm:ss shape is checked, not the exact time shown.
            Assert.Matches(@"^\d\d:\d\d:\d\d$", savedTime.text);
            Assert.Equal(new ObjectId("Empty"), Title(empty));
            Assert.False(((TMPro.TextMeshProUGUI)Host.Get(empty, "m_playTime")).enabled);

            // An empty slot starts a new game on its index at the first level.
            int newGames = 0;
            // A second StartSlot must not start another game: the counter stays at 1.
            empty.OnSaveSlotEmptyStart = () => newGames++;
            empty.StartSlot();
            empty.StartSlot();
            Assert.Equal(1, newGames);
            // The new game takes the empty slot's own index (slot 1) and the scene from
            // m_firstLevelScene, "Intro".
            Assert.Equal(Host.Slot1, saveSystem.GetCurrentGameplaySlotId());
            Assert.Equal("Intro", Host.Get(LevelSystem.Instance, "mSceneToLoad"));

            // A saved slot loads and resumes at the start point's scene.
            int loads = 0;
            saved.OnSaveSlotLoadDone = () => loads++;
            saved.StartSlot();
            // Loading finishes over later frames, so the test polls until the load callback has
            // fired once and the save system is idle.
            Assert.True(Host.RunUntilSaved(() => loads == 1 && !saveSystem.IsSystemBusy()));
            Assert.True(saveSystem.IsCurrentGameplayLoaded() && saveSystem.GetCurrentGameplaySlotId() == Host.Slot0);
            Assert.Equal("Forest", Host.Get(LevelSystem.Instance, "mSceneToLoad"));

            // Re-enabled, the selected slot deletes its save and reports itself empty.
            saved.gameObject.SetActive(false);
            // Deactivating and reactivating runs the slot's OnDisable and OnEnable before it is
            // selected, as reopening the menu would.
            saved.gameObject.SetActive(true);
            List<string> reports = new List<string>();
            // Reports read "index:isEmpty". Selecting gives "0:False", and deleting must then
            // report "0:True".
            saved.OnSaveSlotSelected = (index, isEmpty) => reports.Add(index + ":" + isEmpty);
            int deletes = 0;
            saved.OnSaveSlotDeleteDone = () => deletes++;
            // The empty slot adds 10, so a total of exactly 1 proves only the deleted slot
            // reported completion; 10 or 11 would expose the other slot firing.
            empty.OnSaveSlotDeleteDone = () => deletes += 10;
            saved.Selected();
            saved.Delete();
            Assert.True(Host.RunUntilSaved(() => deletes > 0 && !saveSystem.IsSystemBusy()));
            Assert.Equal(1, deletes);
            Assert.Equal(new[] { "0:False", "0:True" }, reports);
            Assert.False(saveSystem.IsSlotSaved(Host.Slot0));
            Assert.Equal(new ObjectId("Empty"), Title(saved));
            // After the delete the saved slot looks like an empty one: the empty title and a
            // disabled play-time text.
            Assert.False(savedTime.enabled);

            // The delete leaves no load listener behind: another slot's load is not taken for its own.
            saveSystem.LoadSlot(Host.SettingsSlot, null, SaveSystem.OperationMode.BLOCKING);
            // A load of the settings slot afterwards must leave the deleted slot's load counter at
            // 1.
            Assert.Equal(1, loads);
        }

        /// <summary>Text boot: the platform icons and an English locale with no file of its own.</summary>
        private static void English()
        {
            // The null check lets the helper run whether or not a LocalizationSystem already
            // exists.
            Host.Build<TextPlatformIconsSytem>();
            if (LocalizationSystem.Instance == null)
            {
                Host.Build<LocalizationSystem>();
            }
            // A single English entry with no items means the tests compare text ids rather than
            // translated strings.
            LocalizationSystem.Instance.AllLocalizations = new List<LocalizationData> { new LocalizationData { language = SystemLanguage.English, fileName = "none.csv", items = new List<LocalizationItem>() } };
            LocalizationSystem.Instance.SetCurrentLocale(SystemLanguage.English);
        }

        private static TextMeshLocalizer Text(string name)
        {
            // The text component is added before the localizer, so it is already on the object
            // when the localizer arrives.
            GameObject go = new GameObject(name);
            go.AddComponent<TMPro.TextMeshProUGUI>();
            return go.AddComponent<TextMeshLocalizer>();
        }

        /// <summary>
        /// Every id derives from the given one. For "Jump" the name is Jump.name, the description
        /// Jump.text and the video path Jump.mp4. unlockedBy names the item that unlocks it, here a
        /// dialog.
        /// </summary>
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
            // The page stays inactive while its parts are filled, so its start-up does not run
            // with empty references.
            GameObject page = new GameObject("Details");
            page.SetActive(false);
            Host.ViewAnimator(page);
            InGameDetailsPageViewController view = page.AddComponent<InGameDetailsPageViewController>();
            // Each of the four detail parts gets its own root object, named after the part's type,
            // so the page can show and hide parts separately.
            foreach (object part in new object[] { Host.Get(view, "m_heroDetails"), Host.Get(view, "m_skillDetails"), Host.Get(view, "m_npcDetails"), Host.Get(view, "m_tutorialDetails") })
            {
                Host.Set(part, "m_rootElement", new GameObject(part.GetType().Name));
            }
            InGameDetailsPageViewController.TutorialDetails tutorial = (InGameDetailsPageViewController.TutorialDetails)Host.Get(view, "m_tutorialDetails");
            tutorial.m_Name = Text("TutorialName");
            tutorial.m_previewPlayer = new GameObject("Video").AddComponent<BrinoTec.Video.VideoPlayerAdapter>();
            InGameDetailsPageViewController.NPCDetails npc = (InGameDetailsPageViewController.NPCDetails)Host.Get(view, "m_npcDetails");
            npc.m_Name = Text("NpcName");
            npc.m_Quote = Text("NpcQuote");
            npc.m_lockedNPCText = Text("NpcLocked");
            npc.m_Image = new GameObject("NpcImage").AddComponent<UnityEngine.UI.Image>();
            npc.m_LockedNPCObject = new GameObject("NpcLockedObject");
            InGameDetailsPageViewController.SkillDetails skill = (InGameDetailsPageViewController.SkillDetails)Host.Get(view, "m_skillDetails");
            // The skill details have three locked-state panels, each given its own object.
            foreach (string panel in new[] { "m_lockedPanel", "m_lockedPricePanel", "m_lockedQuestPanel" })
            {
                Host.Set(skill, panel, new GameObject(panel));
            }
            skill.m_Name = Text("SkillName");
            skill.m_HeroName = Text("SkillHero");
            skill.m_unlockQuestText = Text("SkillQuest");
            skill.m_UnlockPrice = new GameObject("Price").AddComponent<TMPro.TextMeshProUGUI>();
            skill.m_BuyToUnlockText = new GameObject("Buy").AddComponent<TMPro.TextMeshProUGUI>();
            skill.m_noScrollsToUnlockText = new GameObject("NoScrolls").AddComponent<TMPro.TextMeshProUGUI>();
            skill.m_previewPlayer = new GameObject("SkillVideo").AddComponent<BrinoTec.Video.VideoPlayerAdapter>();
            skill.m_videoImage = new GameObject("VideoImage").AddComponent<UnityEngine.UI.RawImage>();
            skill.m_IconImage = new GameObject("SkillIcon").AddComponent<UnityEngine.UI.Image>();
            InGameDetailsPageViewController.HeroDetails hero = (InGameDetailsPageViewController.HeroDetails)Host.Get(view, "m_heroDetails");
            hero.m_HeroName = Text("HeroName");
            hero.m_HeroQuote = Text("HeroQuote");
            hero.m_HeroAnimatedCh = new GameObject("HeroAnimation").AddComponent<AnimatedChUI>();
            Host.Set(view, "m_lowerInfos", new GameObject("LowerInfos"));
            Host.Set(view, "m_tutorialLockedPanel", new GameObject("Locked"));
            Host.Set(view, "m_description", Text("Description"));
            // The scroll object stays inactive; the scroll area only needs its slider reference.
            GameObject scroll = new GameObject("Scroll");
            scroll.SetActive(false);
            ScrollAreaUI scrollArea = scroll.AddComponent<ScrollAreaUI>();
            Host.Set(scrollArea, "m_slider", scroll.AddComponent<UnityEngine.UI.Slider>());
            Host.Set(view, "m_descriptionScrollArea", scrollArea);
            details = view;
            // The right selector maps the eItemsDetail page type to this details view, behind its
            // own cover page.
            return Host.Build<InGameMenuRightSelector>(s =>
            {
                Host.Set(s, "m_covePage", Host.Cover("RightCover"));
                InGameMenuPageSelector.ItToPage entry = new InGameMenuPageSelector.ItToPage();
                Host.Set(entry, "m_pageType", EInGameMenuPageTypes.eItemsDetail);
                Host.Set(entry, "m_page", view);
                Host.Set(s, "m_pages", new List<InGameMenuPageSelector.ItToPage> { entry });
            });
        }

        /// <summary>
        /// A list page of the in-game menu as the scene holds it: the page, its list with two rows
        /// whose select events the scene wires to the page, and the right selector; then opened.
        /// </summary>
        private static List<ItemUI> ListPage<TPage, TList, TRow, TEvent>(InGameMenuRightSelector selector, Action<TPage, TEvent> wire, Action<TRow> setup = null)
            where TPage : ViewController where TList : InfiniteItemListUI where TRow : ItemUI where TEvent : new()
        {
            // The root stays inactive until the list and selector are set below, so the page opens
            // only once it is complete.
            GameObject root = new GameObject(typeof(TPage).Name);
            root.SetActive(false);
            Host.ViewAnimator(root);
            TPage page = root.AddComponent<TPage>();
            GameObject listObject = new GameObject("List");
            listObject.transform.SetParent(root.transform, false);
            TList list = listObject.AddComponent<TList>();
            List<ItemUI> rows = new List<ItemUI>();
            // Exactly two rows are built. The tests use row 0 as the unlocked item and row 1 as
            // the locked one.
            for (int i = 0; i < 2; i++)
            {
                GameObject row = new GameObject("Row" + i);
                row.SetActive(false);
                row.transform.SetParent(list.transform, false);
                TRow item = row.AddComponent<TRow>();
                Host.Set(item, "m_text", Text("RowText" + i));
                // Each row's select event is a new instance that the caller's delegate wires to
                // the page, for example AddListener(page.TutorialItemSelected). The deselect event
                // is a separate instance with nothing wired.
                TEvent selected = new TEvent();
                wire(page, selected);
                Host.Set(item, "OnSelectedEvent", selected);
                Host.Set(item, "OnDeselectEvent", new TEvent());
                // The optional setup adds row-specific parts, such as the NPC quest icon, while
                // the row is still inactive.
                setup?.Invoke(item);
                row.SetActive(true);
                rows.Add(item);
            }
            // The rows become the list's window items. The marker object is given so that
            // selection has something to move.
            Host.Set(list, "m_windowItemsList", rows);
            Host.Set(list, "m_selectionMarker", new GameObject("Marker"));
            Host.Set(page, "m_itemList", list);
            Host.Set(page, "m_selector", selector);
            // Activating the root opens the page with its list and selector in place; the tests
            // then wait for the first row's details.
            root.SetActive(true);
            return rows;
        }

        [Fact]
        public void TheTutorialListShowsThePickedTutorialOnTheDetailsPageOrItsLockedPanel()
        {
            Host.BuildMenuInputBoot();
            Host.Build<EventSystem>();
            Host.Build<ItemsStatusChangeListenerSystem>();
            English();
            EngineLoop.RunFrame();
            Dialog seen = Host.Dialog("JumpDialog", "Hello", "Hero");
            // The dialog JumpDialog is registered, and after a frame it is forced to Finished.
            // That is what leaves the Jump tutorial unlocked, while DashDialog never exists, so
            // Dash stays locked.
            Host.DialogSystem(seen);
            EngineLoop.RunFrame();
            Host.Set(seen, "mState", DialogState.Finished);
            CommonLockedItemsInfoUI_DB locked = ScriptableObject.CreateInstance<CommonLockedItemsInfoUI_DB>();
            Host.Set(locked, "m_lockedTutorialText", new ObjectId("Locked.name"));
            Host.Set(locked, "m_tutorialLockedDescriptionText", new ObjectId("Locked.text"));
            // The tutorials are listed in the order Jump, Dash, which fixes which row each lands
            // in. Locked tutorials share the Locked.name and Locked.text ids.
            Host.Build<MenuDB>(m =>
            {
                Host.Set(m, "m_tutorialUIDB", new List<TutorialUI_DB> { Tutorial("Jump", "JumpDialog"), Tutorial("Dash", "DashDialog") });
                Host.Set(m, "m_commonLockedItemsUIDB", locked);
            });
            InGameMenuRightSelector selector = DetailsSelector(out InGameDetailsPageViewController details);

            List<ItemUI> rows = ListPage<TutorialViewController, TutorialItemsListUI, TutorialListItemUI, TutorialListItemSelectedEvent>(selector, (page, e) => e.AddListener(page.TutorialItemSelected));

            // Opening the list fills its rows and selects the first, whose details show at once.
            Assert.True(Host.RunUntil(() => details.gameObject.activeSelf && details.SelectedItemId == new ObjectId("Jump"), 2));
            Assert.Equal(new ObjectId("Jump.name"), ((TextMeshLocalizer)Host.Get(rows[0], "m_text")).TextId);
            // The locked row shows the shared Locked.name rather than Dash.name.
            Assert.Equal(new ObjectId("Locked.name"), ((TextMeshLocalizer)Host.Get(rows[1], "m_text")).TextId);
            InGameDetailsPageViewController.TutorialDetails shown = (InGameDetailsPageViewController.TutorialDetails)Host.Get(details, "m_tutorialDetails");
            Assert.Equal(EInGameMenuItemType.eTutorial, details.SelectedItemType);
            Assert.True(shown.m_rootElement.activeSelf && shown.m_Name.gameObject.activeSelf);
            Assert.Equal(new ObjectId("Jump.name"), shown.m_Name.TextId);
            // Only the tail of the url is matched, so the check does not depend on the folder in
            // front of the relative path.
            Assert.EndsWith("Jump.mp4", shown.m_previewPlayer.url);
            Assert.Equal(new ObjectId("Jump.text"), ((TextMeshLocalizer)Host.Get(details, "m_description")).TextId);

            // Picking the locked one shows only the locked panel with the shared text.
            rows[1].Selected();
            // Selecting row 1 directly raises its select event, so the page switches the details
            // to Dash.
            Assert.True(Host.RunUntil(() => details.SelectedItemId == new ObjectId("Dash"), 2));
            Assert.True(((GameObject)Host.Get(details, "m_tutorialLockedPanel")).activeSelf);
            Assert.False(((GameObject)Host.Get(details, "m_lowerInfos")).activeSelf);
            // In the locked state the tutorial's name and video player are hidden, and the
            // description switches to the shared Locked.text.
            Assert.False(shown.m_Name.gameObject.activeSelf || shown.m_previewPlayer.gameObject.activeSelf);
            Assert.Equal(new ObjectId("Locked.text"), ((TextMeshLocalizer)Host.Get(details, "m_description")).TextId);
        }

        [Fact]
        public void AnUnlockedSkillThatCannotBeBoughtShowsItsNoticeWhichClosesItself()
        {
            // Builds the game state, pause, coroutine and level systems the notice view runs with,
            // plus the item-change observer whose notifications drive it.
            Host.Build<GameState>().SetGameState();
            Host.Build<GamePauseManager>();
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            English();
            ItemChangeStateObserver observer = Host.Build<ItemChangeStateObserver>();
            // A sprite over a null texture is enough, because only its identity is checked with
            // Assert.Same.
            Sprite icon = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            SkillActionUI_DB granted = ScriptableObject.CreateInstance<SkillActionUI_DB>();
            Host.Set(granted, "m_id", new ObjectId("Dash"));
            Host.Set(granted, "m_smallIcon", icon);
            Host.Set(granted, "m_nameTextId", new ObjectId("Dash.name"));
            SkillActionUI_DB bought = ScriptableObject.CreateInstance<SkillActionUI_DB>();
            Host.Set(bought, "m_id", new ObjectId("Fire"));
            // Fire is marked buyable; Dash is not, and Dash's entry carries the icon and name the
            // notice should show.
            Host.Set(bought, "m_buyable", true);
            Host.Build<MenuDB>(m => Host.Set(m, "m_skillsActionsUIDB", new List<SkillActionUI_DB> { granted, bought }));

            GameObject go = new GameObject("SkillNotice");
            go.SetActive(false);
            Host.ViewAnimator(go);
            SkillUnlockedNotificationView view = go.AddComponent<SkillUnlockedNotificationView>();
            // A close delay of 0.2 is short enough for the view to reach its exiting state within
            // the 30 polled steps below.
            Host.Set(view, "m_closeDeltaTime", 0.2f);
            Host.Set(view, "m_objectText", Text("SkillName"));
            UnityEngine.UI.Image image = new GameObject("Icon").AddComponent<UnityEngine.UI.Image>();
            Host.Set(view, "m_image", image);
            Host.Build<SkillNoticeNotifierUI>(n => Host.Set(n, "m_skillUnlockedView", view));
            EngineLoop.RunFrame();

            // Neither an eSkill notice for the buyable Fire nor an eNPC notice with Dash's id
            // activates the view. Only an eSkill notice for Dash does.
            observer.NotifyItemStateChanged(EChangingStatusItemType.eSkill, new ObjectId("Fire"));
            observer.NotifyItemStateChanged(EChangingStatusItemType.eNPC, new ObjectId("Dash"));
            Assert.False(go.activeSelf);
            observer.NotifyItemStateChanged(EChangingStatusItemType.eSkill, new ObjectId("Dash"));
            Assert.True(go.activeSelf);
            Assert.Same(icon, image.sprite);
            Assert.Equal(new ObjectId("Dash.name"), ((TextMeshLocalizer)Host.Get(view, "m_objectText")).TextId);
            Assert.True(Host.RunUntil(() => view.IsExiting, 30));
            // After exiting begins, the notice deactivates itself within 10 more polls, with no
            // call from the test.
            Assert.True(Host.RunUntil(() => !go.activeSelf, 10));
        }

        [Fact]
        public void TheNpcListShowsAQuestGiverWithItsIconAndQuoteAndAnUnmetOneLocked()
        {
            Host.BuildMenuInputBoot();
            Host.Build<EventSystem>();
            Host.Build<ItemsStatusChangeListenerSystem>();
            English();
            Host.Build<NPCSystem>();
            // Miller is created in the QUEST state. Owl never gets an Npc, so its row is the
            // locked one.
            Host.Npc("Miller", Npc.State.QUEST);
            EngineLoop.RunFrame();
            Sprite questIcon = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            NPCCommonInfoUI_DB common = ScriptableObject.CreateInstance<NPCCommonInfoUI_DB>();
            Host.Set(common, "m_questGiveImg", questIcon);
            CommonLockedItemsInfoUI_DB locked = ScriptableObject.CreateInstance<CommonLockedItemsInfoUI_DB>();
            Host.Set(locked, "m_lockedNPCText", new ObjectId("Locked.row"));
            Host.Set(locked, "m_lockedNPCNameText", new ObjectId("Locked.name"));
            Host.Set(locked, "m_lockedNPCQuoteText", new ObjectId("Locked.quote"));
            // A material with a null shader is enough, because the locked image is compared only
            // by reference.
            Material lockedLook = new Material((Shader)null);
            Host.Set(locked, "m_lockedNPCImageMaterial", lockedLook);
            List<NPCharacterUI_DB> characters = new List<NPCharacterUI_DB>();
            // The ids follow the NPC id. For Miller they are Miller.name, the quest-giver line
            // Miller.ask and the description Miller.text.
            foreach (string id in new[] { "Miller", "Owl" })
            {
                NPCharacterUI_DB character = ScriptableObject.CreateInstance<NPCharacterUI_DB>();
                Host.Set(character, "m_npcId", new ObjectId(id));
                Host.Set(character, "m_name", new ObjectId(id + ".name"));
                Host.Set(character, "m_QuestGiverText", new ObjectId(id + ".ask"));
                Host.Set(character, "m_DescriptionText", new ObjectId(id + ".text"));
                characters.Add(character);
            }
            Host.Build<MenuDB>(m =>
            {
                Host.Set(m, "m_npcsUIDB", characters);
                Host.Set(m, "m_npcCommonInfoUIDB", common);
                Host.Set(m, "m_commonLockedItemsUIDB", locked);
            });
            InGameMenuRightSelector selector = DetailsSelector(out InGameDetailsPageViewController details);
            // The row setup gives each row a quest icon image that the list can show or hide.
            List<ItemUI> rows = ListPage<NPCViewController, NPCItemsListUI, NPCListItem, NPCListItemSelectedEvent>(selector, (page, e) => e.AddListener(page.NPCItemSelected),
                row => Host.Set(row, "m_questIcon", new GameObject("QuestIcon").AddComponent<UnityEngine.UI.Image>()));
            UnityEngine.UI.Image millerIcon = (UnityEngine.UI.Image)Host.Get(rows[0], "m_questIcon");
            InGameDetailsPageViewController.NPCDetails shown = (InGameDetailsPageViewController.NPCDetails)Host.Get(details, "m_npcDetails");

            // The first row, a quest giver, opens on the details page with its quest quote.
            Assert.True(Host.RunUntil(() => details.gameObject.activeSelf && details.SelectedItemId == new ObjectId("Miller"), 2));
            Assert.Equal(new ObjectId("Miller.name"), ((TextMeshLocalizer)Host.Get(rows[0], "m_text")).TextId);
            // Miller's icon is active and uses the shared quest-giver sprite; Owl's icon is
            // hidden.
            Assert.True(millerIcon.gameObject.activeSelf);
            Assert.Same(questIcon, millerIcon.sprite);
            Assert.Equal(new ObjectId("Locked.row"), ((TextMeshLocalizer)Host.Get(rows[1], "m_text")).TextId);
            Assert.False(((UnityEngine.UI.Image)Host.Get(rows[1], "m_questIcon")).gameObject.activeSelf);
            Assert.Equal(EInGameMenuItemType.eNPC, details.SelectedItemType);
            // For an NPC that has been met, the details root shows and the locked overlay stays
            // hidden.
            Assert.True(shown.m_rootElement.activeSelf && !shown.m_LockedNPCObject.activeSelf);
            Assert.Equal(new ObjectId("Miller.name"), shown.m_Name.TextId);
            Assert.Equal(new ObjectId("Miller.ask"), shown.m_Quote.TextId);
            Assert.Equal(new ObjectId("Miller.text"), ((TextMeshLocalizer)Host.Get(details, "m_description")).TextId);

            // The one never met shows locked, its image in the locked look.
            rows[1].Selected();
            // Picking the unmet Owl switches the details to the locked overlay, the shared locked
            // name and quote, and the locked material.
            Assert.True(Host.RunUntil(() => details.SelectedItemId == new ObjectId("Owl"), 2));
            Assert.True(shown.m_LockedNPCObject.activeSelf);
            Assert.False(((GameObject)Host.Get(details, "m_lowerInfos")).activeSelf);
            Assert.Equal(new ObjectId("Locked.name"), shown.m_Name.TextId);
            Assert.Equal(new ObjectId("Locked.quote"), shown.m_Quote.TextId);
            Assert.Same(lockedLook, shown.m_Image.material);
        }

        /// <summary>
        /// The item is built inactive; the caller's delegate wires its select event before
        /// activation, and the deselect event stays unwired.
        /// </summary>
        private static BrigadeComponentItem GridItem(string name, EInGameMenuItemType type, Action<BrigadeComponentItem> wire)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<UnityEngine.UI.Button>();
            BrigadeComponentItem item = go.AddComponent<BrigadeComponentItem>();
            Host.Set(item, "m_image", go.AddComponent<UnityEngine.UI.Image>());
            Host.Set(item, "m_characterAnimator", new GameObject(name + "Animation").AddComponent<AnimatedChUI>());
            Host.Set(item, "m_selectionEffectObj", new GameObject(name + "Effect"));
            Host.Set(item, "OnDeselectEvent", new BrigadeComponentItemSelectedEvent());
            Host.Set(item, "m_type", type);
            wire(item);
            go.SetActive(true);
            return item;
        }

        [Fact]
        public void TheBrigadePageBuysTheSelectedSkillThroughTheDetailsPage()
        {
            ObjectId vigour = new ObjectId("Vigour");
            // The brigade has three characters and one special, Vigour. Vigour adds 20 max health
            // and costs 15 memory to unlock.
            Brigade brigade = Host.BuildBrigade(3, b => SpecialManager.Instance.statModifierList.Add(new StatModifier { specialId = vigour, modifierType = StatModifier.ModifierType.MAX_HEALTH, modifierValue = 20.0f, memoryRequiredToUnlock = 15.0f }));
            // The added state modifier enables the Menu and Shared input categories while the
            // pause menu is active.
            Host.SetInputData();
            ((List<GameStateModifier>)Host.Get(GameDB.Instance.InputConfig, "GameStateModifierList")).Add(Host.StateInput(GameState.EState.ePauseMenu, InputConsts.Category.Menu, InputConsts.Category.Shared));
            // Maps every action from MenuUp to MenuDelete inclusive in the Menu category, named
            // "A" plus the action number, so pad presses resolve to menu actions.
            for (int menu = InputConsts.Action.MenuUp; menu <= InputConsts.Action.MenuDelete; menu++)
            {
                Rewired.ReInput.mapping.SetAction(menu, "A" + menu, InputConsts.Category.Menu);
            }
            Host.Build<MarketSystem>();
            Host.Build<EventSystem>();
            Host.Build<ItemsStatusChangeListenerSystem>();
            English();
            SkillActionUI_DB skillUI = ScriptableObject.CreateInstance<SkillActionUI_DB>();
            Host.Set(skillUI, "m_id", vigour);
            Host.Set(skillUI, "m_buyable", true);
            Host.Set(skillUI, "m_nameTextId", new ObjectId("Vigour.name"));
            BrigadeHeroUI_DB heroUI = ScriptableObject.CreateInstance<BrigadeHeroUI_DB>();
            Host.Set(heroUI, "m_id", brigade.GetCharacterAt(0).characterId);
            Host.Set(heroUI, "m_skillsActions", new List<SkillActionUI_DB> { skillUI });
            BrigadeUI_DB brigadeUI = ScriptableObject.CreateInstance<BrigadeUI_DB>();
            Host.Set(brigadeUI, "m_heroes", new List<BrigadeHeroUI_DB> { heroUI });
            Host.Build<MenuDB>(m =>
            {
                Host.Set(m, "m_skillsActionsUIDB", new List<SkillActionUI_DB> { skillUI });
                Host.Set(m, "m_brigadeUIDB", brigadeUI);
            });
            // 20 memory is collected. Buying Vigour at 15 should leave 20 − 15 = 5.
            brigade.CollectMemory(20.0f);
            InGameMenuRightSelector selector = DetailsSelector(out InGameDetailsPageViewController details);
            // The pause-menu state enables the menu input mapped above before the page opens.
            GameState.Instance.SetPauseMenuState();
            EngineLoop.RunFrame();

            GameObject root = new GameObject("BrigadePage");
            root.SetActive(false);
            Host.ViewAnimator(root);
            BrigadePageViewController page = root.AddComponent<BrigadePageViewController>();
            // Each grid item's select event calls the page's BrigadeInfoItemSelected, so moving
            // the selection updates the details page.
            Action<BrigadeComponentItem> wire = item =>
            {
                BrigadeComponentItemSelectedEvent selected = new BrigadeComponentItemSelectedEvent();
                selected.AddListener(page.BrigadeInfoItemSelected);
                Host.Set(item, "OnSelectedEvent", selected);
            };
            BrigadeComponentItem heroItem = GridItem("Hero", EInGameMenuItemType.eHero, wire);
            BrigadeComponentItem skillItem = GridItem("Skill", EInGameMenuItemType.eSkill, wire);
            GameObject column = new GameObject("Column");
            column.transform.SetParent(root.transform, false);
            // The single column holds the hero and then the skill, so MenuDown moves from the hero
            // to the skill.
            BrigadeComponentInfo info = column.AddComponent<BrigadeComponentInfo>();
            Host.Set(info, "m_character", heroItem);
            Host.Set(info, "m_skillsActions", new List<BrigadeComponentItem> { skillItem });
            GameObject grid = new GameObject("Grid");
            grid.transform.SetParent(root.transform, false);
            BrigadeInfo brigadeInfo = grid.AddComponent<BrigadeInfo>();
            Host.Set(brigadeInfo, "m_brigadeId", new ObjectId("Brigade"));
            Host.Set(brigadeInfo, "m_componentsList", new List<BrigadeComponentInfo> { info });
            GameObject status = new GameObject("Status");
            status.transform.SetParent(root.transform, false);
            BrigadeStatusUI statusUI = status.AddComponent<BrigadeStatusUI>();
            Host.Set(statusUI, "m_brigadeId", new ObjectId("Brigade"));
            // Each status bar wraps one scrollbar and has no blinkers.
            foreach (string bar in new[] { "m_healthScrollBar", "m_energyScrollBar" })
            {
                UnityEngine.UI.Scrollbar scrollbar = new GameObject(bar).AddComponent<UnityEngine.UI.Scrollbar>();
                Host.Set(statusUI, bar, Host.Build<MultiScrollbarUI>(b =>
                {
                    Host.Set(b, "m_scrollbars", new List<UnityEngine.UI.Scrollbar> { scrollbar });
                    Host.Set(b, "m_blinkers", new List<GameObject>());
                }));
            }
            // The memory animator has Idle and Bounce states. Any state moves to Bounce on the
            // "Update" trigger, so a Bounce state shows that the status reacted to the memory
            // change.
            Animator memoryAnimator = new GameObject("MemoryValue").AddComponent<Animator>();
            memoryAnimator.AddState(0, "Idle", 1.0f, "", true);
            memoryAnimator.AddState(0, "Bounce", 1.0f, "", true);
            memoryAnimator.AddTransition(0, null, "Bounce", "Update");
            Host.Set(statusUI, "m_memoryValueAnimator", memoryAnimator);
            Host.Set(page, "m_selector", selector);
            Host.Set(page, "m_detailsViewController", details);
            Host.Set(page, "m_brigadeInfos", brigadeInfo);
            Host.Set(page, "m_brigadeStatus", statusUI);
            // The left selector opens the brigade page by default, which starts the sequence
            // asserted below.
            Host.Build<InGameMenuPageSelector>(s =>
            {
                Host.Set(s, "m_covePage", Host.Cover("LeftCover"));
                InGameMenuPageSelector.ItToPage entry = new InGameMenuPageSelector.ItToPage();
                Host.Set(entry, "m_pageType", EInGameMenuPageTypes.eBrigade);
                Host.Set(entry, "m_page", page);
                Host.Set(s, "m_pages", new List<InGameMenuPageSelector.ItToPage> { entry });
                Host.Set(s, "m_defaultPage", EInGameMenuPageTypes.eBrigade);
            });

            // The page opens on its hero, shown on the details page.
            Assert.True(Host.RunUntil(() => details.gameObject.activeSelf && details.SelectedItemType == EInGameMenuItemType.eHero, 20));
            Host.PressOnce(InputConsts.Action.MenuDown);
            Assert.True(Host.RunUntil(() => details.SelectedItemId == vigour && selector.IsCurrentPageShowed, 20));
            InGameDetailsPageViewController.SkillDetails shown = (InGameDetailsPageViewController.SkillDetails)Host.Get(details, "m_skillDetails");
            Assert.True(shown.m_lockedPanel.activeSelf && shown.m_BuyToUnlockText.gameObject.activeSelf);
            // The price text "15" comes from the modifier's memoryRequiredToUnlock of 15.
            Assert.Equal("15", shown.m_UnlockPrice.text);

            // Confirming buys the selected skill: it becomes unlocked, memory drops 20 → 5 and the
            // locked panel hides. After one more frame the memory animator is in Bounce.
            Host.PressOnce(InputConsts.Action.MenuConfirm);
            Assert.True(SpecialManager.Instance.GetSpecialById(vigour).IsUnlocked());
            Assert.Equal(5.0f, brigade.brigadeStatistics.CurrentMemory);
            Assert.False(shown.m_lockedPanel.activeSelf);
            EngineLoop.RunFrame();
            Assert.True(memoryAnimator.GetCurrentAnimatorStateInfo(0).IsName("Bounce"));
        }

        /// <summary>
        /// Builds one world page with a single room mark at roomAt and a start zoom of 2. The
        /// mark's focus marker starts hidden, and the mark is the world's default target.
        /// </summary>
        private static MapWorldUI World(Transform page, ObjectId id, string room, Vector2 roomAt)
        {
            GameObject go = new GameObject("World" + id.Id, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(page, false);
            MapWorldUI world = go.AddComponent<MapWorldUI>();
            Host.Set(world, "m_worldId", id);
            Host.Set(world, "m_worldTitleText", new ObjectId(room + ".world"));
            Host.Set(world, "m_startZoom", 2.0f);
            GameObject element = new GameObject(room, typeof(RectTransform));
            element.transform.SetParent(go.transform, false);
            ((RectTransform)element.transform).anchoredPosition = roomAt;
            MapElementUI mark = element.AddComponent<MapElementUI>();
            Host.Set(mark, "m_roomId", Host.Id(room));
            GameObject focus = new GameObject(room + "Focus");
            focus.SetActive(false);
            Host.Set(mark, "m_focusMarker", focus);
            Host.Set(world, "m_defaultTarget", mark);
            return world;
        }

        [Fact]
        public void TheMapScreenOpensOnTheCurrentRoomAndItsLegendAndNextMapFollowThePad()
        {
            Host.BuildMenuInputBoot();
            // The next-map, previous-map and legend actions are mapped like the other menu actions
            // so that PressOnce can reach them.
            foreach (int action in new[] { InputConsts.Action.MenuNextMap, InputConsts.Action.MenuPrevMap, InputConsts.Action.MenuMapLegend })
            {
                Rewired.ReInput.mapping.SetAction(action, "A" + action, InputConsts.Category.Menu);
            }
            Host.Build<SaveSystem>();
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            Host.ObserveItems();
            Host.Build<NPCSystem>();
            English();
            Host.Build<HintSystem>(h => Host.Set(h, "gameEventObserver", new GameEventObserver()));
            RoomCoordinator coordinator = Host.Build<RoomCoordinator>();
            MapInfoCollector collector = Host.Build<MapInfoCollector>(m => { Host.Set(m, "m_poolSize", 4); Host.Set(m, "m_worldPoolSize", 2); });
            Host.Build<MapElementNotifier>(n =>
            {
                n.NpcMapModule = new NpcMapModule();
                n.ChestMapModule = new ChestMapModule();
                n.gameEventObserver = new GameEventObserver();
            });
            RoomActivator hall = Host.Build<RoomActivator>(r =>
            {
                r.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                Host.Set(r, "m_roomId", Host.Id("Hall"));
            }, "Hall");
            EngineLoop.RunFrame();
            // The load is completed after the first frame, when the coordinator and collector have
            // started.
            LevelSystem.Instance.LoadComplete();
            GameObject brigade = new GameObject("Brigade");
            brigade.AddComponent<FormationReference>();
            hall.gameObject.SendMessage("OnTriggerEnter2D", brigade.AddComponent<BoxCollider2D>());
            // Entering Hall makes it the brigade's current room, which the map opens on.
            EngineLoop.RunFrame();
            ((List<ObjectId>)Host.Get(collector, "m_visitedWorlds")).Add(Host.Id("Cave"));

            GameObject go = new GameObject("Map", typeof(RectTransform));
            go.SetActive(false);
            Animator animator = go.AddComponent<Animator>();
            // The Enter clip ends with an EnterAnimationFinished event at 0.06. The Switch clip
            // updates its info at 0.02 and ends at 0.06. Switch is reached from any state on the
            // "Transition" trigger and returns to Idle.
            Host.Clip(animator, "Enter", 0.06f, "OnEnterAnimationFadeFull", 0.02f).AddEvent(new AnimationEvent { functionName = "EnterAnimationFinished", time = 0.06f });
            animator.AddState(0, "Idle", 1.0f, "", true);
            AnimationClip transition = Host.Clip(animator, "Switch", 0.06f, "OnTransitionAnimationBegin", 0.0f);
            transition.AddEvent(new AnimationEvent { functionName = "OnTransitionAnimationUpdateInfos", time = 0.02f });
            transition.AddEvent(new AnimationEvent { functionName = "OnTransitionAnimationEnd", time = 0.06f });
            animator.AddTransition(0, "Enter", "Idle");
            animator.AddTransition(0, null, "Switch", "Transition");
            animator.AddTransition(0, "Switch", "Idle");
            MapPage map = go.AddComponent<MapPage>();
            MapWorldUI home = World(go.transform, coordinator.LevelId, "Hall", new Vector2(10.0f, 20.0f));
            MapWorldUI cave = World(go.transform, Host.Id("Cave"), "Grotto", new Vector2(-5.0f, 0.0f));
            RectTransform page = (RectTransform)go.transform;
            // The page is 200 by 200. The home world puts Hall at (10, 20) with start zoom 2, so
            // centring on it moves the page to -(10, 20) × 2 = (-20, -40).
            page.sizeDelta = new Vector2(200.0f, 200.0f);
            MapNavigatorUI navigator = Host.Build<MapNavigatorUI>(n =>
            {
                Host.Set(n, "m_root", (RectTransform)new GameObject("NavRoot", typeof(RectTransform)).transform);
                Host.Set(n, "m_page", page);
                // The zoom limits 0.5 to 4 contain the worlds' start zoom of 2.
                Host.Set(n, "m_minZoom", 0.5f);
                Host.Set(n, "m_maxZoom", 4.0f);
            });
            GameObject legendObject = new GameObject("Legend");
            legendObject.SetActive(false);
            Host.ViewAnimator(legendObject);
            MapLegendUI legend = legendObject.AddComponent<MapLegendUI>();
            TMPro.TextMeshProUGUI chests = new GameObject("Chests").AddComponent<TMPro.TextMeshProUGUI>();
            Host.Set(map, "m_commonMapBackground", new GameObject("Background"));
            Host.Set(map, "m_legenda", legend);
            Host.Set(map, "m_maps", new List<MapWorldUI> { home, cave });
            Host.Set(map, "m_worldHint", Text("Hint"));
            Host.Set(map, "m_hintIcon", new GameObject("HintIcon").AddComponent<UnityEngine.UI.Image>());
            Host.Set(map, "m_navigator", navigator);
            Host.Set(map, "m_npcCountText", new GameObject("Npcs").AddComponent<TMPro.TextMeshProUGUI>());
            Host.Set(map, "m_chestCountText", chests);
            Host.Set(map, "m_worldTitleText", Text("WorldTitle"));
            go.SetActive(true);

            // Opened, the map shows the current world focused on the brigade's room.
            Assert.True(Host.RunUntil(() => map.IsIdle, 20));
            Assert.True(home.gameObject.activeSelf && !cave.gameObject.activeSelf);
            Assert.True(((GameObject)Host.Get(home.GetElementFromId(Host.Id("Hall")), "m_focusMarker")).activeSelf);
            Assert.Equal(new Vector2(-20.0f, -40.0f), page.anchoredPosition);
            Assert.Equal(new ObjectId("Hall.world"), ((TextMeshLocalizer)Host.Get(map, "m_worldTitleText")).TextId);
            // "0/0" because no chest is registered in the level.
            Assert.Equal("0/0", chests.text);

            // The legend button opens the legend; pressing it again once the legend is idle closes
            // it.
            Host.PressOnce(InputConsts.Action.MenuMapLegend);
            Assert.True(legendObject.activeSelf);
            Assert.True(Host.RunUntil(() => legend.IsIdle, 10));
            Host.PressOnce(InputConsts.Action.MenuMapLegend);
            Assert.True(Host.RunUntil(() => !legendObject.activeSelf, 20));

            // The next visited world follows through the transition.
            Host.PressOnce(InputConsts.Action.MenuNextMap);
            // Cave was added to the visited worlds by hand, so next-map moves to it. Its title
            // text is switched during the transition.
            Assert.True(Host.RunUntil(() => cave.gameObject.activeSelf && map.IsIdle, 20));
            Assert.False(home.gameObject.activeSelf);
            Assert.Equal(new ObjectId("Grotto.world"), ((TextMeshLocalizer)Host.Get(map, "m_worldTitleText")).TextId);
        }
    }
}
