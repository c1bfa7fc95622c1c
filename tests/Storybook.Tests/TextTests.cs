/*
 * Covers the text pipeline: localization lookup by id, per-locale CSV files under the streaming
 * assets path, subtitles timed against video playback, a text component that follows locale
 * changes and takes its icon sprite asset from the input device, and a cutscene view that hands
 * back to play. Each test builds the systems it needs through Host, with PlatformSystem and
 * LocalizationSystem built before the components that read them. Time moves only through
 * EngineLoop frames or Host.RunUntil. World and input are reset both before and after every test,
 * so no test sees objects or input state left by another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class TextTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so this reset runs before each
        /// one.
        /// </summary>
        public TextTests()
        {
            Host.ResetWorld();
            Host.ResetInput();
        }

        /// <summary>
        /// xUnit calls Dispose after each test, so the next test class also starts from a reset
        /// world and input.
        /// </summary>
        public void Dispose()
        {
            Host.ResetWorld();
            Host.ResetInput();
        }

        [Fact]
        public void LocalizationLoadsTheShippedCsvOnALocaleChangeAndAnswersById()
        {
            Host.Build<PlatformSystem>();
            // Both locales name the same file and have empty item lists, so the strings read below
            // can only come from loading that file when the locale changes.
            LocalizationSystem localization = Host.Build<LocalizationSystem>(l =>
            {
                l.fallbackLanguage = SystemLanguage.English;
                l.AllLocalizations = new List<LocalizationData>
                {
                    new LocalizationData { language = SystemLanguage.English, fileName = "Localization.csv", items = new List<LocalizationItem>() },
                    new LocalizationData { language = SystemLanguage.Spanish, fileName = "Localization.csv", items = new List<LocalizationItem>() },
                };
            });
            // Counts localeChanged raises; every later assert expects the count to be exactly one.
            int changes = 0;
            localization.localeChanged += () => changes++;

            localization.SetCurrentLocale(SystemLanguage.Spanish);
            Assert.Equal(SystemLanguage.Spanish, localization.GetCurrentLocale());
            Assert.Equal(1, changes);
            Assert.Equal("Play", localization.GetLocalizedString(new ObjectId("MENU_PLAY")));
            Assert.Equal("Quit", localization.GetLocalizedString(new ObjectId("MENU_QUIT")));

            // Setting the locale that is already current, and restoring Unknown from save state,
            // are both expected to raise no further change.
            localization.SetCurrentLocale(SystemLanguage.Spanish);
            localization.SetLocaleFromSaveState(SystemLanguage.Unknown);
            Assert.Equal(1, changes);
            // An id the loaded table lacks answers null, not an empty string and not the id text.
            Assert.Null(localization.GetLocalizedString(new ObjectId("NO_SUCH_TEXT")));
        }
    
        [Fact]
        public void LocalizationShowsTheLocalizedColumnOfTheLocaleFileAndEnglishWhereItIsEmpty()
        {
            // The streaming assets path is overwritten here, so it is saved first and restored in
            // finally; the Guid gives each run its own temp folder.
            string oldPath = Application.streamingAssetsPath;
            Application.streamingAssetsPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "storybook-text-" + Guid.NewGuid().ToString("N"));
            try
            {
                System.IO.Directory.CreateDirectory(Application.streamingAssetsPath);
                // Semicolon-separated with a header row: MENU_PLAY has "Jouer" in its localized
                // column, while MENU_QUIT's last column is empty.
                System.IO.File.WriteAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "French.csv"),
                    "TEXT_ID;NOTE;ENG;LOC_TXT\nMENU_PLAY;Main menu, start button;Play;Jouer\nMENU_QUIT;Main menu, quit button;Quit;\n");
                Host.Build<PlatformSystem>();
                LocalizationSystem localization = Host.Build<LocalizationSystem>(l =>
                {
                    l.fallbackLanguage = SystemLanguage.English;
                    l.AllLocalizations = new List<LocalizationData>
                    {
                        new LocalizationData { language = SystemLanguage.English, items = new List<LocalizationItem> { new LocalizationItem("MENU_PLAY", "Play") } },
                        new LocalizationData { language = SystemLanguage.French, fileName = "French.csv", items = new List<LocalizationItem>() },
                    };
                });

                localization.SetCurrentLocale(SystemLanguage.French);
                Assert.Equal("Jouer", localization.GetLocalizedString(new ObjectId("MENU_PLAY")));
                Assert.Equal("Quit", localization.GetLocalizedString(new ObjectId("MENU_QUIT")));
            }
            finally
            {
                // The folder is deleted before the path is restored, because the delete reads the
                // temp path still held in streamingAssetsPath.
                System.IO.Directory.Delete(Application.streamingAssetsPath, true);
                Application.streamingAssetsPath = oldPath;
            }
        }

        [Fact]
        public void MovieViewShowsTheLocalizedSubtitleOfTheVideoTimeAndExitsAtTheEnd()
        {
            Host.Build<PlatformSystem>();
            Host.Build<LocalizationSystem>(l =>
            {
                l.fallbackLanguage = SystemLanguage.English;
                l.AllLocalizations = new List<LocalizationData>
                {
                    new LocalizationData { language = SystemLanguage.English, items = new List<LocalizationItem> { new LocalizationItem("SUB_HELLO", "Hello"), new LocalizationItem("SUB_BYE", "Bye") } },
                };
            });
            // The times are minute, second, millisecond vectors, as the subtitle test below reads
            // them: SUB_HELLO runs 0.1 s to 0.3 s and SUB_BYE runs 0.5 s to 0.7 s.
            Subtitle subtitles = Host.Build<Subtitle>(s => Host.Set(s, "m_subsCSVDataList", new List<SubsCSVData>
            {
                new SubsCSVData { SubId = new ObjectId("SUB_HELLO"), Start = new Vector3(0, 0, 100), Duration = new Vector3(0, 0, 200) },
                new SubsCSVData { SubId = new ObjectId("SUB_BYE"), Start = new Vector3(0, 0, 500), Duration = new Vector3(0, 0, 200) },
            }));
            TMPro.TextMeshProUGUI text = new GameObject("Subs").AddComponent<TMPro.TextMeshProUGUI>();
            MovieViewController view = Host.Build<MovieViewController>(v =>
            {
                BrinoTec.Video.VideoPlayerAdapter player = v.gameObject.AddComponent<BrinoTec.Video.VideoPlayerAdapter>();
                // A 0.9 s clip outlasts SUB_BYE's 0.7 s end, so the view is expected to start
                // exiting only after both subtitles have played.
                player.length = 0.9;
                Host.Set(v, "m_movie", new StreamingAssetReference());
                Host.Set(v, "m_videoPlayer", player);
                Host.Set(v, "m_subtitleText", text);
                Host.Set(v, "m_subtitles", subtitles);
            });
            BrinoTec.Video.VideoPlayerAdapter video = view.GetComponent<BrinoTec.Video.VideoPlayerAdapter>();
            // The view is driven as if its enter animation had ended; the waits below expect video
            // time to advance after this call.
            view.EnterAnimationFinished();

            // Each wait is followed by one more frame before the text is read, so the view has
            // updated at least once at that video time.
            Assert.True(Host.RunUntil(() => video.time >= 0.2));
            EngineLoop.RunFrame();
            Assert.Equal("Hello", text.text);
            Assert.True(Host.RunUntil(() => video.time >= 0.4));
            EngineLoop.RunFrame();
            // 0.4 s falls in the gap between SUB_HELLO's end at 0.3 s and SUB_BYE's start at 0.5
            // s, so the text is expected to be cleared.
            Assert.Equal("", text.text);
            Assert.True(Host.RunUntil(() => video.time >= 0.6));
            EngineLoop.RunFrame();
            Assert.Equal("Bye", text.text);
            // At 0.6 s the 0.9 s video is still playing, so the view must not be exiting yet.
            Assert.False(view.IsExiting);
            Assert.True(Host.RunUntil(() => view.IsExiting, 30));
        }
    
        [Fact]
        public void TextMeshLocalizerShowsTheLocaleTextAndDeviceIconsAndFollowsALocaleChange()
        {
            TMPro.TMP_SpriteAsset keys = ScriptableObject.CreateInstance<TMPro.TMP_SpriteAsset>();
            InputDevice device = ScriptableObject.CreateInstance<InputDevice>();
            // Maps the KEYBOARD behaviour to the keys sprite asset; the localizer is later
            // expected to give the text exactly this asset.
            Host.Set(device, "m_spriteAssetList", Host.ListOf(typeof(InputDevice), "BehaviourSpriteAsset", new object[] { "behaviour", InputDeviceBehaviour.KEYBOARD, "spriteAsset", keys }));
            Host.BuildInputBoot(device);
            Host.Build<TextPlatformIconsSytem>();
            LocalizationSystem localization = Host.Build<LocalizationSystem>(l =>
            {
                l.fallbackLanguage = SystemLanguage.English;
                l.AllLocalizations = new List<LocalizationData>
                {
                    new LocalizationData { language = SystemLanguage.English, items = new List<LocalizationItem> { new LocalizationItem("MENU_PLAY", "Start") } },
                    new LocalizationData { language = SystemLanguage.French, fileName = "Localization.csv", items = new List<LocalizationItem>() },
                };
            });
            EngineLoop.RunFrame();
            TMPro.TextMeshProUGUI text = null;
            // No frame runs between this build and the first assert, so the text and sprite asset
            // are expected to be set during the build itself.
            Host.Build<TextMeshLocalizer>(t =>
            {
                text = t.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
                Host.Set(t, "m_textId", new ObjectId("MENU_PLAY"));
            });

            Assert.Equal("Start", text.text);
            Assert.Same(keys, text.spriteAsset);
            // No frame runs after the locale change either; the text is expected to update within
            // this call.
            localization.SetCurrentLocale(SystemLanguage.French);
            Assert.Equal("Play", text.text);
        }
    
        [Fact]
        public void CutsceneViewHandsBackToPlayAndHidesItsCanvasWhenItsExitAnimationEnds()
        {
            // Init is called before the rule is handed to the view; Evaluate at the end is
            // expected to return true once the view has handed back to play.
            TriggerTransitionRule toGame = ScriptableObject.CreateInstance<TriggerTransitionRule>();
            toGame.Init();
            Canvas canvas = new GameObject("CutsceneCanvas").AddComponent<Canvas>();
            CutsceneViewController view = Host.Build<CutsceneViewController>(v =>
            {
                v.transform.SetParent(canvas.transform, false);
                BrinoTec.Video.VideoPlayerAdapter player = v.gameObject.AddComponent<BrinoTec.Video.VideoPlayerAdapter>();
                player.length = 0.1;
                // Hide is a 0.1 s state reached from Shown by the Exit trigger; its event at 0.08
                // s calls ExitAnimationFinished on the view.
                Animator animator = v.GetComponent<Animator>() ?? v.gameObject.AddComponent<Animator>();
                animator.AddState(0, "Shown");
                AnimationClip exit = animator.AddState(0, "Hide", 0.1f);
                animator.AddTransition("Shown", "Hide", "Exit");
                exit.AddEvent(new AnimationEvent { time = 0.08f, functionName = "ExitAnimationFinished" });
                Host.Set(v, "m_movie", new StreamingAssetReference());
                Host.Set(v, "m_videoPlayer", player);
                Host.Set(v, "m_pauseToGameRule", toGame);
                Host.Set(v, "m_rootCanvas", canvas);
            });
            view.EnterAnimationFinished();

            // The canvas is still active when the view starts exiting; it is expected to go
            // inactive only after the Hide clip's event fires.
            Assert.True(Host.RunUntil(() => view.IsExiting, 30));
            Assert.True(canvas.gameObject.activeSelf);
            Assert.True(Host.RunUntil(() => !canvas.gameObject.activeSelf, 20));
            Assert.True(toGame.Evaluate());
        }

        [Fact]
        public void SubtitleSeeksToTheRowStartedLastAndReadsMinuteSecondMillisecondTimes()
        {
            Host.Build<PlatformSystem>();
            Host.Build<LocalizationSystem>(l =>
            {
                l.fallbackLanguage = SystemLanguage.English;
                l.AllLocalizations = new List<LocalizationData>
                {
                    new LocalizationData { language = SystemLanguage.English, items = new List<LocalizationItem> { new LocalizationItem("A", "One"), new LocalizationItem("B", "Two"), new LocalizationItem("C", "Three") } },
                };
            });
            // With minute, second, millisecond times, A runs 1 s to 3 s, B runs 62.5 s to 63.5 s,
            // and C runs 120 s to 125 s.
            Subtitle subtitles = Host.Build<Subtitle>(s => Host.Set(s, "m_subsCSVDataList", new List<SubsCSVData>
            {
                new SubsCSVData { SubId = new ObjectId("A"), Start = new Vector3(0, 1, 0), Duration = new Vector3(0, 2, 0) },
                new SubsCSVData { SubId = new ObjectId("B"), Start = new Vector3(1, 2, 500), Duration = new Vector3(0, 1, 0) },
                new SubsCSVData { SubId = new ObjectId("C"), Start = new Vector3(2, 0, 0), Duration = new Vector3(0, 5, 0) },
            }));

            // At 63 s the last row already started is B, which is still within its 62.5 s to 63.5
            // s span.
            subtitles.SeekAt(63.0f);
            Assert.Equal("Two", subtitles.GetNext(63.0f));
            // 64 s is past B's end at 63.5 s and before C starts at 120 s, so empty; 121 s falls
            // inside C.
            Assert.Equal("", subtitles.GetNext(64.0f));
            Assert.Equal("Three", subtitles.GetNext(121.0f));
            // Seeking back to 0.5 s, before A starts at 1 s, gives empty; 2 s then lies inside A's
            // 1 s to 3 s span.
            subtitles.SeekAt(0.5f);
            Assert.Equal("", subtitles.GetNext(0.5f));
            Assert.Equal("One", subtitles.GetNext(2.0f));
            // 62.5 s is exactly B's start, so a row is expected to count as started at its own
            // start time.
            subtitles.SeekAt(62.5f);
            Assert.Equal("Two", subtitles.GetNext(62.5f));
        }
}
}
