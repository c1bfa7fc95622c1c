/*
 * These xUnit tests build menu scenes by hand, run the engine loop frame by frame, and assert how
 * the menu components react to simulated pad input. Scenes are made of new game objects whose
 * private serialized fields are filled by name through Host.Set. Objects are mostly created
 * inactive and switched on only after wiring, so their startup runs with every field in place.
 * Small builder helpers return wired pieces: flow pages, menu pages, page selectors, credits
 * lists, an options boot and an audio page. Every Host.RunUntil result is asserted true, so each
 * awaited condition must hold within its bound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Action = Storybook.InputConsts.Action;

namespace Storybook.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the constructor runs before every test and
    /// Dispose after it; both reset the world and input so objects and pad state never leak between
    /// tests.
    /// </summary>
    public class MenusTests : IDisposable
    {
        public MenusTests()
        {
            Host.ResetWorld();
            Host.ResetInput();
        }

        public void Dispose()
        {
            Host.ResetWorld();
            Host.ResetInput();
            // The audio page leaves its volumes on the buses.
            FMODUnity.RuntimeManager.GetBus("bus:/SFX").setVolume(1.0f);
            // Both buses go back to full volume, since the audio test changes the SFX bus through
            // its slider.
            FMODUnity.RuntimeManager.GetBus("bus:/Music").setVolume(1.0f);
        }

        /// <summary>
        /// Builds an inactive flow page under the manager, with a view animator, a ViewController
        /// and a FlowPage. The auto-proceed delay goes into the page's private field; the flow test
        /// passes 0.2 for a page that leaves on its own and 0 for one it drives by hand.
        /// </summary>
        private static FlowPage Page(FlowManager manager, string name, float autoProceed)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(manager.transform, false);
            go.SetActive(false);
            Host.ViewAnimator(go);
            go.AddComponent<ViewController>();
            FlowPage page = go.AddComponent<FlowPage>();
            Host.Set(page, "m_autoProceedDeltaTime", autoProceed);
            return page;
        }

        [Fact]
        public void FlowPagesEnterExitOnTheirTimerAndMoveTheFlowManagersStateMachine()
        {
            GameObject root = new GameObject("Flow");
            // The root stays inactive until the state machine has its states, so FlowManager and
            // PlayMakerFSM start up only after the graph exists.
            root.SetActive(false);
            PlayMakerFSM fsm = root.AddComponent<PlayMakerFSM>();
            FlowManager manager = root.AddComponent<FlowManager>();
            FlowPage logo = Page(manager, "Logo", 0.2f);
            FlowPage title = Page(manager, "Title", 0.0f);
            logo.gameObject.SetActive(true);
            // The graph is Logo → Title on ToNextPage, then Title → Options on ToOptions; the
            // asserts below follow the active state along this path.
            fsm.Fsm.AddState("Logo").AddTransition("ToNextPage", "Title");
            fsm.Fsm.AddState("Title").AddTransition("ToOptions", "Options");
            fsm.Fsm.AddState("Options");
            root.SetActive(true);
            // Awake hides every page; the state machine shows the one it needs.
            Assert.False(logo.gameObject.activeSelf);
            logo.gameObject.SetActive(true);
            ViewController logoView = logo.GetComponent<ViewController>();
            Assert.True(logoView.IsEntering);

            // The logo finishes entering, then leaves by itself after its 0.2 delay, and its exit
            // sends ToNextPage, which moves the machine to Title.
            Assert.True(Host.RunUntil(() => logoView.IsIdle, 10));
            Assert.True(Host.RunUntil(() => logoView.IsExiting, 20));
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Title", 20));

            // A one-shot exit transition instead of ToNextPage, by an explicit ExitView.
            title.gameObject.SetActive(true);
            ViewController titleView = title.GetComponent<ViewController>();
            Assert.True(Host.RunUntil(() => titleView.IsIdle, 10));
            // Title has a zero delay, so the test sets the exit event itself and calls ExitView by
            // hand.
            title.ExitTransition = "ToOptions";
            titleView.ExitView();
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Options", 20));
            // The transition is cleared once it fires, so a later exit would not reuse ToOptions.
            Assert.Null(title.ExitTransition);
        }
        /// <summary>
        /// Creates an active child named `name` under `parent` and returns its single new component
        /// of type T.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Like Page but without FlowPage: an inactive view that a page selector shows and hides.
        /// </summary>
        private static ViewController MenuPage(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(false);
            Host.ViewAnimator(go);
            return go.AddComponent<ViewController>();
        }

        /// <summary>An entry of a serialized list whose fields are private.</summary>
        private static object Entry(Type type, params object[] pairs)
        {
            // Needs a parameterless constructor. `pairs` alternates field name and value, for
            // example ("m_pageType", eBrigade, "m_page", view), so an odd count throws at pairs[i
            // + 1].
            object entry = Activator.CreateInstance(type);
            for (int i = 0; i < pairs.Length; i += 2)
            {
                Host.Set(entry, (string)pairs[i], pairs[i + 1]);
            }
            return entry;
        }

        /// <summary>
        /// `pages` alternates page type and view. The cover is moved under the selector before it
        /// is stored, and a call with no pages leaves an empty list, as the right selector here
        /// has.
        /// </summary>
        private static InGameMenuPageSelector Selector<T>(GameObject parent, InGameMenuPageCover cover, params object[] pages) where T : InGameMenuPageSelector
        {
            T selector = Child<T>(parent, typeof(T).Name);
            cover.transform.SetParent(selector.transform, false);
            Host.Set(selector, "m_covePage", cover);
            Host.Set(selector, "m_waitBeforeUpdate", 0.1f);
            List<InGameMenuPageSelector.ItToPage> list = new List<InGameMenuPageSelector.ItToPage>();
            for (int i = 0; i < pages.Length; i += 2)
            {
                // Each page-type/view pair becomes one list entry with its private fields set
                // through Entry.
                list.Add((InGameMenuPageSelector.ItToPage)Entry(typeof(InGameMenuPageSelector.ItToPage), "m_pageType", pages[i], "m_page", pages[i + 1]));
            }
            Host.Set(selector, "m_pages", list);
            return selector;
        }

        [Fact]
        public void TheInGameMenuSwitchesPagesFromTheTopMenuAndLeavesThroughTheExitDialog()
        {
            Host.BuildMenuInputBoot();
            GameObject canvas = new GameObject("Canvas");
            // The canvas is kept off until 175, so the menu, its selectors and the tabs start up
            // only once fully wired.
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            GameObject root = new GameObject("InGameMenu");
            root.transform.SetParent(canvas.transform, false);
            Host.ViewAnimator(root, "OnAnimationSwitchGameStateCallback", 0.05f);
            InGameMenuPage menu = root.AddComponent<InGameMenuPage>();

            ViewController brigade = MenuPage(root, "BrigadePage");
            ViewController options = MenuPage(root, "OptionsPage");
            InGameMenuPageSelector left = Selector<InGameMenuLeftSelector>(root, Host.Cover("LeftCover"),
                EInGameMenuPageTypes.eBrigade, brigade, EInGameMenuPageTypes.eOptions, options);
            // With Brigade as the default page, the left half opens on the brigade view, as
            // asserted at 177.
            Host.Set(left, "m_defaultPage", EInGameMenuPageTypes.eBrigade);
            InGameMenuPageSelector right = Selector<InGameMenuRightSelector>(root, Host.Cover("RightCover"));

            ItemSelectorUI tabs = Child<ItemSelectorUI>(root, "Tabs");
            ItemUI brigadeTab = Child<ItemUI>(tabs.gameObject, "BrigadeTab");
            ItemUI optionsTab = Child<ItemUI>(tabs.gameObject, "OptionsTab");
            // The items stay in list order (sorting off), so page-right from BrigadeTab lands on
            // OptionsTab.
            Host.Set(tabs, "m_items", new List<ItemUI> { brigadeTab, optionsTab });
            Host.Set(tabs, "m_selectionMarker", new GameObject("Marker"));
            Host.Set(tabs, "m_sortItems", false);
            Host.Set(tabs, "m_manageInputInternally", false);
            InGameTopMenu top = Child<InGameTopMenu>(root, "TopMenu");
            Host.Set(top, "m_selector", tabs);
            Host.Set(top, "m_leftSelector", left);
            // Each tab is mapped to a page type that the left selector also maps, so selecting a
            // tab can name a left page.
            Host.Set(top, "m_pages", new List<InGameTopMenu.ItemToPage>
            {
                (InGameTopMenu.ItemToPage)Entry(typeof(InGameTopMenu.ItemToPage), "m_item", brigadeTab, "m_pageType", EInGameMenuPageTypes.eBrigade),
                (InGameTopMenu.ItemToPage)Entry(typeof(InGameTopMenu.ItemToPage), "m_item", optionsTab, "m_pageType", EInGameMenuPageTypes.eOptions),
            });
            // The border tints its Image over 0.1 with the colour bound to the current view; only
            // the options view is bound, to red, which is checked at 184.
            InGameMenuBorderColor border = Child<InGameMenuBorderColor>(root, "LeftBorder");
            UnityEngine.UI.Image borderImage = border.gameObject.AddComponent<UnityEngine.UI.Image>();
            Host.Set(border, "m_targetSprite", borderImage);
            Host.Set(border, "m_transitionTime", 0.1f);

            // These two rules tell the two ways of leaving apart: after each close exactly one of
            // them evaluates true.
            TriggerTransitionRule toGame = ScriptableObject.CreateInstance<TriggerTransitionRule>();
            TriggerTransitionRule toExit = ScriptableObject.CreateInstance<TriggerTransitionRule>();
            Host.Set(menu, "m_topBarSelector", top);
            Host.Set(menu, "m_leftSelector", left);
            Host.Set(menu, "m_rightSelector", right);
            Host.Set(menu, "m_rootCanvas", canvas.GetComponent<Canvas>());
            Host.Set(menu, "m_pauseToGameRule", toGame);
            Host.Set(menu, "m_pauseToExitRule", toExit);
            Host.Set(menu, "m_leftBorderColor", border);
            Host.Set(menu, "m_viewToColorBinding", new List<InGameMenuPage.ViewControllerColorBinding>
            {
                (InGameMenuPage.ViewControllerColorBinding)Entry(typeof(InGameMenuPage.ViewControllerColorBinding), "m_view", options, "m_color", Color.red),
            });

            // The exit dialog starts hidden; its confirm and cancel events call the menu's exit
            // handlers.
            GameObject dialogObject = new GameObject("ExitDialog");
            dialogObject.SetActive(false);
            DialogUI dialog = dialogObject.AddComponent<DialogUI>();
            dialog.OnConfirmedEvent.AddListener(menu.OnDialogExitGameConfirmed);
            dialog.OnCancelledEvent.AddListener(menu.OnDialogExitGameCanceled);

            canvas.SetActive(true);
            // Opening waits until the menu has finished entering and the left half shows its
            // default page.
            Assert.True(Host.RunUntil(() => menu.IsIdle && left.IsCurrentPageShowed, 20));
            Assert.True(brigade.gameObject.activeSelf);

            // The page-right button moves the top menu to the next tab and the left half to its page.
            Host.PressOnce(Action.MenuPageRight);
            // The tab moves at once, while the left page swap takes frames (up to 40 here) and
            // hides the brigade view when it is done.
            Assert.Same(optionsTab, tabs.CurrenItem);
            Assert.True(Host.RunUntil(() => left.IsCurrentPageShowed && options.gameObject.activeSelf, 40));
            Assert.False(brigade.gameObject.activeSelf);
            Assert.True(Host.RunUntil(() => borderImage.color == Color.red, 20));

            // With the exit dialog shown the menu keeps still; cancelling closes the menu back to the game.
            dialog.Show();
            // Page-left is ignored while the dialog is up, so the tab stays on options.
            Host.PressOnce(Action.MenuPageLeft);
            Assert.Same(optionsTab, tabs.CurrenItem);
            // Back while the dialog is shown cancels it, and the cancel handler closes the whole
            // menu; the canvas ends up inactive.
            Host.PressOnce(Action.MenuBack);
            Assert.True(Host.RunUntil(() => !canvas.activeSelf, 60));
            // The game rule fires and the exit rule does not, and the options page is hidden with
            // the menu.
            Assert.True(toGame.Evaluate());
            Assert.False(toExit.Evaluate());
            Assert.False(options.gameObject.activeSelf);

            // Opened again; confirming leaves through the exit rule.
            canvas.SetActive(true);
            // The same objects are reused; the menu opens again and shows its left page before the
            // dialog is raised.
            Assert.True(Host.RunUntil(() => menu.IsIdle && left.IsCurrentPageShowed, 20));
            dialog.Show();
            Host.PressOnce(Action.MenuConfirm);
            Assert.True(Host.RunUntil(() => !canvas.activeSelf, 60));
            Assert.True(toExit.Evaluate());
            // The game rule now reads false, so its earlier true does not carry over into the
            // second close.
            Assert.False(toGame.Evaluate());
        }
        /// <summary>
        /// Makes a credits list with one entry per key, each using the key as text id at font size
        /// 10.
        /// </summary>
        private static CreditsUI_DB Credits(params string[] keys)
        {
            CreditsUI_DB db = ScriptableObject.CreateInstance<CreditsUI_DB>();
            foreach (string key in keys)
            {
                db.Entries.Add((CreditsUI_DB.EntryData)Entry(typeof(CreditsUI_DB.EntryData), "m_textId", new ObjectId(key), "m_fontSize", 10.0f));
            }
            return db;
        }

        [Fact]
        public void FakeCreditsSetByTheActionScrollUpAndLoop()
        {
            Host.BuildInputBoot();
            // A fresh credits DB gives SetInGameCreditsType somewhere to write the type.
            GameDB.Instance.inGameCredits = ScriptableObject.CreateInstance<InGameCreditsDB>();
            Host.Build<TextPlatformIconsSytem>();
            // Each key localizes to "key text", so the texts shown tell which list was used: the
            // real list holds only Director, the fake list Music and Thanks.
            LocalizationData english = new LocalizationData { language = SystemLanguage.English, items = new List<LocalizationItem>() };
            foreach (string key in new[] { "Director", "Music", "Thanks" })
            {
                english.items.Add(new LocalizationItem(key, key + " text"));
            }
            Host.Build<LocalizationSystem>(l =>
            {
                l.AllLocalizations = new List<LocalizationData> { english };
                l.fallbackLanguage = SystemLanguage.English;
            });
            Host.Build<MenuDB>(m =>
            {
                Host.Set(m, "m_creditsUIDB", Credits("Director"));
                Host.Set(m, "m_fakeCreditsUIDB", Credits("Music", "Thanks"));
            });

            // A 200×40 view, short enough that six pooled rows are more than it needs at once.
            GameObject view = new GameObject("Credits", typeof(RectTransform));
            view.SetActive(false);
            ((RectTransform)view.transform).sizeDelta = new Vector2(200.0f, 40.0f);
            List<CreditsItem> pool = new List<CreditsItem>();
            // Six pooled rows, each with a TextMeshPro text, a localizer and a CreditsItem wired
            // to both.
            for (int i = 0; i < 6; i++)
            {
                GameObject row = new GameObject("Row" + i, typeof(RectTransform));
                row.transform.SetParent(view.transform, false);
                TMPro.TextMeshProUGUI text = row.AddComponent<TMPro.TextMeshProUGUI>();
                TextMeshLocalizer localizer = row.AddComponent<TextMeshLocalizer>();
                CreditsItem item = row.AddComponent<CreditsItem>();
                Host.Set(item, "m_text", text);
                Host.Set(item, "m_textLoc", localizer);
                pool.Add(item);
            }
            CreditsUI credits = view.AddComponent<CreditsUI>();
            // CreditsUI gets its own copy of the list, so the test's `pool` still names all six
            // rows when it looks for active ones.
            Host.Set(credits, "m_poolItemsList", new List<CreditsItem>(pool));
            Host.Set(credits, "autoscrollSpeed", 200.0f);
            int loops = 0;
            // The loop event counts how many times the list wrapped back to its start.
            UnityEngine.Events.UnityEvent loopPoint = new UnityEngine.Events.UnityEvent();
            loopPoint.AddListener(() => loops++);
            Host.Set(credits, "loopPointReached", loopPoint);

            // The state machine runs the set-type action with FAKE and then reaches FINISHED, so
            // the type is set before the view is switched on.
            PlayMakerFSM fsm = Host.Fsm(new HutongGames.PlayMaker.Actions.SetInGameCreditsType { inGameCreditsType = InGameCreditsType.FAKE }, "FINISHED");
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "FINISHED", 5));
            view.SetActive(true);

            // The view is filled from the fake list, top down, wrapping to its start.
            List<CreditsItem> shown = pool.FindAll(i => i.gameObject.activeSelf);
            // Rows are sorted by y, highest first, which gives top-to-bottom order.
            shown.Sort((a, b) => ((RectTransform)b.transform).anchoredPosition.y.CompareTo(((RectTransform)a.transform).anchoredPosition.y));
            List<string> texts = shown.ConvertAll(i => i.GetComponent<TMPro.TextMeshProUGUI>().text);
            // The third row repeats Music: after Music and Thanks the fake list wraps, which also
            // raises the loop event checked next.
            Assert.Equal(new[] { "Music text", "Thanks text", "Music text" }, texts.GetRange(0, 3));
            Assert.True(loops > 0);
            CreditsItem first = shown[0];
            float y = ((RectTransform)first.transform).anchoredPosition.y;
            EngineLoop.RunFrame();
            // After one frame the top row sits higher, since autoscroll moves rows up at 200 per
            // second.
            Assert.True(((RectTransform)first.transform).anchoredPosition.y > y);
            // The top row is deactivated once it has scrolled out of the view.
            Assert.True(Host.RunUntil(() => !first.gameObject.activeSelf, 50));
        }
        /// <summary>
        /// Reads a bus's current volume from FMOD; the call's result code is ignored.
        /// </summary>
        private static float BusVolume(string path)
        {
            float volume;
            FMODUnity.RuntimeManager.GetBus(path).getVolume(out volume);
            return volume;
        }

        /// <summary>
        /// A slider that also carries an ItemUI, so an ItemSelectorUI can list it as an item.
        /// </summary>
        private static Slider VolumeSlider(GameObject parent, string name)
        {
            Slider slider = Child<Slider>(parent, name);
            slider.gameObject.AddComponent<ItemUI>();
            return slider;
        }

        /// <summary>A save system with a settings slot, as the boot scene holds it.</summary>
        private static void BuildSaveSystem()
        {
            // Only the settings slot and its options section matter here; the gameplay slot list
            // is empty, and the ids are the ones the audio test's save listener compares against.
            Host.Build<SaveSystem>(sv => Host.Set(sv, "m_storybookSaveGameDataConfig", new StorybookSaveGameDataConfig
            {
                saveGameDir = "saves",
                settingsSlotConfig = new StorybookSaveGameDataConfig.IdDirectory { id = new ObjectId("Settings"), directory = "settings" },
                settingsSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = new ObjectId("Options"), filename = "options.sav" },
                gameplaySlotConfigList = new List<StorybookSaveGameDataConfig.IdDirectory>(),
                checkpointSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = new ObjectId("Checkpoint"), filename = "checkpoint.sav" },
            }));
        }

        /// <summary>The boot an options page needs: input, audio, localization, save and options systems.</summary>
        private static OptionsSystem BuildOptionsBoot()
        {
            // The systems are built in this order before the options system, which is built last
            // and receives AudioOptions with an SFX volume of 0.5.
            Host.BuildMenuInputBoot();
            Host.Build<EventSystem>();
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            Host.Build<AudioSystem>();
            BuildSaveSystem();
            LocalizationData english = new LocalizationData { language = SystemLanguage.English, items = new List<LocalizationItem>() };
            Host.Build<LocalizationSystem>(l =>
            {
                l.AllLocalizations = new List<LocalizationData> { english };
                l.fallbackLanguage = SystemLanguage.English;
            });
            return Host.Build<OptionsSystem>(o =>
            {
                AudioOptions audio = o.gameObject.AddComponent<AudioOptions>();
                Host.Set(audio, "m_sfxVolume", 0.5f);
                Host.Set(o, "m_audioOptions", audio);
            });
        }

        /// <summary>The audio options page (inactive) with its sliders, subtitles toggle, selector and apply dialog.</summary>
        private static InGameAudioOptionsPage AudioPage(Transform parent)
        {
            // Returned inactive; a null parent leaves it at scene root. The selector order SFX,
            // music, subtitles is why two downs reach the subtitles toggle.
            GameObject root = new GameObject("AudioOptionsPage");
            root.transform.SetParent(parent, false);
            root.SetActive(false);
            Host.ViewAnimator(root);
            Slider sfx = VolumeSlider(root, "Sfx");
            Slider music = VolumeSlider(root, "Music");
            ToggleItemUI subtitles = Child<ToggleItemUI>(root, "Subtitles");
            Host.Set(subtitles, "m_toggleSwitchItem", new GameObject("Switch"));
            ItemSelectorUI selector = Child<ItemSelectorUI>(root, "Selector");
            Host.Set(selector, "m_items", new List<ItemUI> { sfx.GetComponent<ItemUI>(), music.GetComponent<ItemUI>(), subtitles });
            Host.Set(selector, "m_selectionMarker", new GameObject("Marker"));
            Host.Set(selector, "m_sortItems", false);
            Host.Set(selector, "m_manageInputInternally", false);
            GameObject dialogObject = new GameObject("ApplyDialog");
            dialogObject.SetActive(false);
            DialogUI dialog = dialogObject.AddComponent<DialogUI>();
            InGameAudioOptionsPage page = root.AddComponent<InGameAudioOptionsPage>();
            Host.Set(page, "m_sfxSlider", sfx);
            Host.Set(page, "m_musicSlider", music);
            Host.Set(page, "m_subtitleItem", subtitles);
            Host.Set(page, "m_applyChangesDialog", dialog);
            Host.Set(page, "m_navBar", new GameObject("NavBar"));
            Host.Set(page, "m_selector", selector);
            // The apply dialog's yes and no go to the page, which commits or drops the pending
            // changes.
            dialog.OnConfirmedEvent.AddListener(page.OnDialogConfirm);
            dialog.OnCancelledEvent.AddListener(page.OnDialogCancel);
            return page;
        }

        [Fact]
        public void TheAudioOptionsPageChangesVolumesByPadCancelsAndConfirmsThroughItsDialog()
        {
            OptionsSystem options = BuildOptionsBoot();
            // One frame lets the boot systems start before the page is built.
            EngineLoop.RunFrame();
            InGameAudioOptionsPage page = AudioPage(null);
            GameObject root = page.gameObject;
            Slider sfx = (Slider)Host.Get(page, "m_sfxSlider");
            ToggleItemUI subtitles = (ToggleItemUI)Host.Get(page, "m_subtitleItem");
            ItemSelectorUI selector = (ItemSelectorUI)Host.Get(page, "m_selector");
            GameObject dialogObject = ((DialogUI)Host.Get(page, "m_applyChangesDialog")).gameObject;
            int confirmed = 0;
            page.OnOptionsConfirmed += () => confirmed++;
            // The settings save asks the savables for their data, as each save does.
            List<string> saved = new List<string>();
            // The listener records, for each prepare-data call, whether the slot is Settings and
            // the section is Options; the single "True/True" at 405 proves one settings save
            // happened.
            SaveSystem.Instance.SubscribeToPrepareSavableDataEvent(new ListenerMethod<ObjectId, ObjectId, SaveGameMessage>((slot, section, message) => saved.Add((slot == new ObjectId("Settings")) + "/" + (section == new ObjectId("Options")))));

            root.SetActive(true);
            // The slider opens on the stored SFX volume of 0.5.
            Assert.Equal(0.5f, sfx.value);
            // Navigation has to be enabled before pad input moves the page's selector.
            page.EnableNavigation();
            EngineLoop.RunFrame();

            // Right held on the first item raises the sfx volume by one a second, heard at once.
            Host.Pad.SetButton(Action.MenuRight, true);
            EngineLoop.RunFrames(10);
            Host.Pad.SetButton(Action.MenuRight, false);
            EngineLoop.RunFrame();
            // Ten held frames move 0.5 to 0.7, a step of 0.02 per frame. The bus follows the
            // slider at once, while the stored options keep 0.5 until the change is confirmed.
            Assert.Equal(0.7f, sfx.value, 2);
            Assert.Equal(sfx.value, BusVolume("bus:/SFX"));
            Assert.Equal(0.5f, options.MyAudioOptions.SfxVolume);

            // Back drops the change.
            Host.PressOnce(Action.MenuBack);
            // Back puts both the slider and the bus back to the stored 0.5.
            Assert.Equal(0.5f, sfx.value);
            Assert.Equal(0.5f, BusVolume("bus:/SFX"));

            // Down twice reaches the subtitles; left turns them on; confirm asks, and the dialog's yes applies.
            Host.PressOnce(Action.MenuDown);
            Host.PressOnce(Action.MenuDown);
            Assert.Same(subtitles, selector.CurrenItem);
            // Left flips the toggle from off to on.
            Host.PressOnce(Action.MenuLeft);
            Assert.True(subtitles.Value);
            // The first confirm only opens the apply dialog; the second is taken by the dialog,
            // whose yes commits: one confirmation, stored subtitles on, and a single save.
            Host.PressOnce(Action.MenuConfirm);
            Assert.True(dialogObject.activeSelf);
            Host.PressOnce(Action.MenuConfirm);
            Assert.False(dialogObject.activeSelf);
            Assert.Equal(1, confirmed);
            Assert.True(options.MyAudioOptions.Subtitles);
            Assert.Equal(new[] { "True/True" }, saved);
            EngineLoop.RunFrame();
        }
        /// <summary>
        /// A selector button that runs `click` when pressed. Its selected event calls the view's
        /// ItemSelected, and it gets an empty deselect event so that both are non-null.
        /// </summary>
        private static InGameSelectableButtonUI OptionButton(ItemSelectorUI parent, string id, OptionsView view, UnityEngine.Events.UnityAction click)
        {
            InGameSelectableButtonUI item = Child<InGameSelectableButtonUI>(parent.gameObject, id);
            item.gameObject.AddComponent<Button>().onClick.AddListener(click);
            Host.Set(item, "m_Id", new ObjectId(id));
            InGameButtonUIISelectedEvent selected = new InGameButtonUIISelectedEvent();
            selected.AddListener(view.ItemSelected);
            Host.Set(item, "OnSelectedEvent", selected);
            Host.Set(item, "OnDeselectEvent", new InGameButtonUIISelectedEvent());
            return item;
        }

        [Fact]
        public void TheOptionsViewHandsNavigationToTheSoundPageAndBackAndAsksBeforeExit()
        {
            BuildOptionsBoot();
            GameObject root = new GameObject("OptionsView");
            root.SetActive(false);
            Host.ViewAnimator(root);
            OptionsView view = root.AddComponent<OptionsView>();
            InGameAudioOptionsPage audio = AudioPage(root.transform);
            // The right selector maps the options page type to the audio page, which is how
            // OptionsView gets that page shown.
            InGameMenuPageSelector right = Selector<InGameMenuRightSelector>(root, Host.Cover("RightCover"), EInGameMenuPageTypes.eOptions, audio);
            ItemSelectorUI selector = Child<ItemSelectorUI>(root, "Selector");
            InGameSelectableButtonUI sound = OptionButton(selector, "SoundOptions", view, view.OnOptionClick);
            InGameSelectableButtonUI exit = OptionButton(selector, "ExitGame", view, view.OnExitGameButtonClick);
            Host.Set(selector, "m_items", new List<ItemUI> { sound, exit });
            Host.Set(selector, "m_selectionMarker", new GameObject("Marker"));
            Host.Set(selector, "m_sortItems", false);
            GameObject exitDialog = new GameObject("ExitDialog");
            exitDialog.SetActive(false);
            exitDialog.AddComponent<DialogUI>();
            GameObject navBar = new GameObject("NavBar");
            Host.Set(view, "m_rightPageSelector", right);
            Host.Set(view, "m_selector", selector);
            Host.Set(view, "m_audioPage", audio);
            Host.Set(view, "m_exitGameConfirmDialog", exitDialog.GetComponent<DialogUI>());
            Host.Set(view, "m_navBar", navBar);
            root.SetActive(true);
            // Two frames let the view and its selector start before input is sent.
            EngineLoop.RunFrames(2);

            // Confirm on the sound option opens the audio page, which takes the navigation.
            Host.PressOnce(Action.MenuConfirm);
            Assert.True(audio.gameObject.activeSelf);
            Assert.False(navBar.activeSelf);
            ItemSelectorUI audioSelector = (ItemSelectorUI)Host.Get(audio, "m_selector");
            // Down now moves the audio page's selector to music, while the option list stays on
            // the sound button.
            Host.PressOnce(Action.MenuDown);
            Assert.Same(((Slider)Host.Get(audio, "m_musicSlider")).GetComponent<ItemUI>(), audioSelector.CurrenItem);
            Assert.Same(sound, selector.CurrenItem);

            // Back on the audio page gives the navigation back; the exit option asks first.
            Host.PressOnce(Action.MenuBack);
            // Back closes the audio page and returns the nav bar, so the next down moves the
            // option list again.
            Assert.True(Host.RunUntil(() => !audio.gameObject.activeSelf, 10));
            Assert.True(navBar.activeSelf);
            Host.PressOnce(Action.MenuDown);
            Assert.Same(exit, selector.CurrenItem);
            // Confirm on the exit button only opens the exit dialog.
            Host.PressOnce(Action.MenuConfirm);
            Assert.True(exitDialog.activeSelf);
        }
        [Fact]
        public void TheCloseButtonClosesAnOpenViewButNotWhileItOpensOrADialogIsUp()
        {
            Host.BuildMenuInputBoot();
            GameObject go = new GameObject("MapLegend");
            go.SetActive(false);
            Host.ViewAnimator(go);
            ViewController view = go.AddComponent<ViewController>();
            CloseViewOnButtonUI close = go.AddComponent<CloseViewOnButtonUI>();
            Host.Set(close, "m_view", view);
            // The close button listens for MenuBack on this view.
            Host.Set(close, "m_action", Action.MenuBack);
            GameObject dialog = new GameObject("Dialog");
            dialog.SetActive(false);
            dialog.AddComponent<DialogUI>();
            go.SetActive(true);

            // Back pressed while the view is still entering does not close it.
            Host.Pad.SetButton(Action.MenuBack, true);
            EngineLoop.RunFrame();
            Assert.True(view.IsEntering);
            Host.Pad.SetButton(Action.MenuBack, false);
            Assert.True(Host.RunUntil(() => view.IsIdle, 10));
            // With a dialog up, back closes the dialog and the view stays idle; only the next back
            // starts the exit.
            dialog.SetActive(true);
            Host.PressOnce(Action.MenuBack);
            Assert.False(dialog.activeSelf);
            Assert.True(view.IsIdle);
            Host.PressOnce(Action.MenuBack);
            Assert.True(view.IsExiting);
        }
        [Fact]
        public void GoingBackToTheMainMenuClearsTheMapAndSetsTheRealCredits()
        {
            Host.BuildInputBoot();
            GameDB.Instance.inGameCredits = ScriptableObject.CreateInstance<InGameCreditsDB>();
            // FAKE is set first so that the later REAL proves the reset wrote it.
            GameDB.Instance.inGameCredits.InGameCreditsType = InGameCreditsType.FAKE;
            BuildSaveSystem();
            MapInfoCollector map = Host.Build<MapInfoCollector>();
            Host.Build<ItemsStatusChangeListenerSystem>();
            Host.Build<BackToMainMenuResetUI>();
            // One frame lets the built systems start before a room is recorded.
            EngineLoop.RunFrame();
            // The visit marks both the Forest world and its Clearing room.
            map.VisitRoom(new ObjectId("Forest"), new ObjectId("Clearing"));

            GameState.Instance.SetPauseMenuState();
            // Pausing keeps the map; only the main-menu state at 510 clears it and switches the
            // credits to REAL.
            EngineLoop.RunFrame();
            Assert.True(map.HasVisitedWorld(new ObjectId("Forest")));
            GameState.Instance.SetMenuState();
            EngineLoop.RunFrame();
            Assert.False(map.HasVisitedWorld(new ObjectId("Forest")));
            Assert.False(map.GetRoomVisitedInfo(new ObjectId("Clearing")));
            Assert.Equal(InGameCreditsType.REAL, GameDB.Instance.inGameCredits.InGameCreditsType);
        }
        [Fact]
        public void TheScrollAreaScrollsLongTextByTheRightStickAndHidesItsBarForShortText()
        {
            Host.BuildMenuInputBoot();
            GameObject mask = new GameObject("Mask", typeof(RectTransform));
            ((RectTransform)mask.transform).sizeDelta = new Vector2(200.0f, 100.0f);
            GameObject content = new GameObject("Description", typeof(RectTransform));
            content.transform.SetParent(mask.transform, false);
            TMPro.TextMeshProUGUI text = content.AddComponent<TMPro.TextMeshProUGUI>();
            text.fontSize = 20.0f;
            text.text = "1\n2\n3\n4\n5\n6\n7\n8\n9\n10";
            DynamicSizeFromTextUI size = content.AddComponent<DynamicSizeFromTextUI>();
            Host.Set(size, "m_text", text);
            GameObject bar = new GameObject("ScrollBar");
            Slider slider = bar.AddComponent<Slider>();
            ScrollAreaUI area = Host.Build<ScrollAreaUI>(a =>
            {
                Host.Set(a, "m_scrollBar", bar);
                Host.Set(a, "m_slider", slider);
                Host.Set(a, "m_scrollMask", mask.AddComponent<RectMask2D>());
                Host.Set(a, "m_resizableArea", size);
                // A speed of 2 per second; stick down for 10 frames gives 10 × 0.02 × 2 = 0.4 on
                // the slider.
                Host.Set(a, "m_scrollSpeed", 2.0f);
            });
            float overflow = size.Height - 100.0f;
            Assert.True(overflow > 0.0f);

            // The stick pushed down for 10 frames moves the slider by 2 a second and the text up with it.
            Host.Pad.SetAxis(Action.MenuRightVertical, -1.0f);
            EngineLoop.RunFrames(10);
            Host.Pad.SetAxis(Action.MenuRightVertical, 0.0f);
            // Two frames with the stick released let the position settle before it is read.
            EngineLoop.RunFrames(2);
            Assert.Equal(0.4f, slider.value, 3);
            // The content moves up by the slider fraction of the overflow, 0.4 × overflow.
            Assert.Equal(0.4f * overflow, ((RectTransform)content.transform).anchoredPosition.y, 2);
            Assert.True(bar.activeSelf);

            // Text that fits hides the bar and sits at the top.
            text.text = "1";
            // After the text changes, ResetSlider measures again: one line fits, so the bar hides
            // and the content goes back to y 0.
            area.ResetSlider();
            EngineLoop.RunFrames(2);
            Assert.False(bar.activeSelf);
            Assert.Equal(0.0f, ((RectTransform)content.transform).anchoredPosition.y);
        }
    }
}
