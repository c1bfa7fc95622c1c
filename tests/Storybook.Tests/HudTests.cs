using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Storybook.Actions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Storybook.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the world is reset before each test and again
    /// after it.
    /// </summary>
    public class HudTests : IDisposable
    {
        public HudTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        [Fact]
        public void ToggleHudActionSlidesTheHudInAndOutAndFinishesWithTheSlide()
        {
            Host.Build<SceneReferenceSystem>();
            GameObject bars = null;
            HudGUI hud = Host.Build<HudGUI>(h =>
            {
                bars = new GameObject("Bars", typeof(RectTransform));
                bars.transform.SetParent(h.transform, false);
                h.CrossSceneObjectId = new ObjectId("HudGUI");
                h.RectForEffect = (RectTransform)bars.transform;
                h.Curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
                h.Displacement = new Vector2(0.0f, 100.0f);
                h.AnimationTime = 0.1f;
                h.showOnLoadComplete = false;
            });
            GameObject owner = new GameObject("HudFsm");
            PlayMakerFSM fsm = Host.Fsm(owner, new FsmStateAction[] { new ToggleHudActionScript { Hide = false } });
            // Each toggle state sends FINISHED only once its slide has run. So reaching "Hide"
            // means the show slide is done, and reaching "Done" means the hide slide is done.
            fsm.Fsm.AddState("Hide", new ToggleHudActionScript { Hide = true }).AddTransition("FINISHED", "Done");
            fsm.Fsm.AddState("Done");
            fsm.Fsm.GetState("Act").AddTransition("FINISHED", "Hide");
            EngineLoop.RunFrame();

            // With a displacement of (0, 100), the shown bars sit at 0 - 100 = -100 and stay
            // active. Hidden, they return to 0 and are deactivated. The 20-frame bound has to
            // cover a 0.1 s slide.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Hide", 20));
            Assert.Equal(-100.0f, hud.RectForEffect.anchoredPosition.y, 3);
            Assert.True(bars.activeSelf);
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Done", 20));
            Assert.Equal(0.0f, hud.RectForEffect.anchoredPosition.y, 3);
            Assert.False(bars.activeSelf);
        }

        [Fact]
        public void BossHudActionPointsTheHudAtTheBossHealthAndIcon()
        {
            Host.Build<SceneReferenceSystem>();
            Sprite kraken = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            Scrollbar bar = new GameObject("Bar").AddComponent<Scrollbar>();
            MultiScrollbarUI bars = Host.Build<MultiScrollbarUI>(m => Host.Set(m, "m_scrollbars", new List<Scrollbar> { bar }));
            Image icon = new GameObject("Icon").AddComponent<Image>();
            BossHUD hud = Host.Build<BossHUD>(h =>
            {
                Host.Set(h, "m_healthbar", bars);
                Host.Set(h, "m_bossIcon", icon);
                Host.Set(h, "m_idToSprites", Host.ListOf(typeof(BossHUD), "IdToSprite",
                    new object[] { "id", new ObjectId("Merman"), "sprite", null },
                    new object[] { "id", new ObjectId("Kraken"), "sprite", kraken }));
            });
            Host.Build<BossHUDRefGetter>(g =>
            {
                Host.Set(g, "m_hud", hud);
                Host.Set(g, "m_id", new ObjectId("BossHUD"));
            });
            GameObject boss = new GameObject("Kraken");
            PlayMakerFSM bossFsm = boss.AddComponent<PlayMakerFSM>();
            FsmFloat health = bossFsm.Fsm.Variables.AddVariable(new FsmFloat("Health") { Value = 50.0f });
            bossFsm.Fsm.Variables.AddVariable(new FsmFloat("MaxHealth") { Value = 200.0f });
            EngineLoop.RunFrame();

            // bossId picks the Kraken sprite from m_idToSprites. bossHUDId has to match the
            // getter's m_id so the action finds this HUD.
            PlayMakerFSM setup = Host.Fsm(new BossHUDPlaymakerAction
            {
                gameObject = Host.Target(boss),
                healthVarName = "Health",
                maxHealthVarName = "MaxHealth",
                bossId = "Kraken",
                bossHUDId = "BossHUD",
            }, "FINISHED");
            // Two frames let the action resolve the HUD and the boss variables and reach FINISHED.
            EngineLoop.RunFrames(2);
            Assert.Equal("FINISHED", setup.ActiveStateName);
            Assert.Same(kraken, icon.sprite);
            Assert.Equal(0.25f, bar.size, 3);
            health.Value = 100.0f;
            EngineLoop.RunFrame();
            Assert.Equal(0.5f, bar.size, 3);

            // Frozen, the bar drops the boss's health; hidden and shown again, the HUD stops polling.
            bars.FreezeValue();
            health.Value = 20.0f;
            EngineLoop.RunFrame();
            Assert.Equal(0.5f, bar.size, 3);
            bars.UnfreezeValue();
            hud.gameObject.SetActive(false);
            hud.gameObject.SetActive(true);
            EngineLoop.RunFrame();
            // Health is 20 by now, but the bar still reads 0.5.
            Assert.Equal(0.5f, bar.size, 3);
        }
        [Fact]
        public void NotificationViewsCloseAfterTheirTimeHoldingItWhileTheGameIsPaused()
        {
            GameState gameState = Host.Build<GameState>();
            Host.Build<GamePauseManager>();
            gameState.SetGameState();
            EngineLoop.RunFrame();
            GameObject go = new GameObject("HintsNotice");
            go.SetActive(false);
            Host.ViewAnimator(go);
            NewHintsNotificationView view = go.AddComponent<NewHintsNotificationView>();
            Host.Set(view, "m_closeDeltaTime", 0.2f);
            // The test deactivates the object when the exit animation ends, which is how it
            // observes the view closing.
            view.OnExitAnimationDone += () => go.SetActive(false);

            go.SetActive(true);
            Assert.True(Host.RunUntil(() => view.IsIdle, 10));
            gameState.SetPauseMenuState();
            // The close time is 0.2 s, yet after 30 paused frames the view is still idle. The
            // pause holds the countdown.
            EngineLoop.RunFrames(30);
            Assert.True(view.IsIdle);
            gameState.SetGameState();
            Assert.True(Host.RunUntil(() => view.IsExiting, 15));
            Assert.True(Host.RunUntil(() => !go.activeSelf, 10));

            // Shown again, it starts its time anew and closes again.
            go.SetActive(true);
            // If the countdown had carried on from the last showing, the view would already be
            // exiting here.
            EngineLoop.RunFrames(8);
            Assert.False(view.IsExiting);
            Assert.True(Host.RunUntil(() => !go.activeSelf, 30));
        }
    }
}
