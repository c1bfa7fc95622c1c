/*
 * Exercises the effect system's pooled effects and the visual helpers they rely on: Spine and
 * particle spawns from FSM actions, faders, tints on material properties, OLO, stun,
 * path-following, scalable and balloon effects, and light pulsing. Prefabs are built inactive so
 * their components are configured before activation. They are then registered in pools of size one
 * through the private m_effectPools field, so a freed effect is the same object the next spawn
 * returns. Each test spawns or starts an effect, pumps frames with EngineLoop or Host.RunUntil,
 * and checks positions, colours and callbacks at the start, midway and end.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Storybook.Utils;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class EffectsTests : IDisposable
    {
        public EffectsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        [Fact]
        public void SpawnGfxEffectActionPlaysAPooledSpineEffectAtTheFacingOffsetUntilItEnds()
        {
            GameObject prefab = new GameObject("Spark");
            prefab.SetActive(false);
            SkeletonAnimation skeleton = prefab.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = Host.Skeleton("burst", 0.1f);
            skeleton.AnimationName = "burst";
            prefab.AddComponent<MeshRenderer>();
            prefab.AddComponent<SimpleGfxEffect>().target = skeleton;
            // A pool of size one holds the Spark prefab, and the spawned instance is later found
            // as a child of the effect system.
            EffectSystem effects = Host.Build<EffectSystem>(e => Host.Set(e, "m_effectPools", new List<ObjectPool> { new ObjectPool { prefab = prefab, poolSize = 1 } }));
            GameObject root = Host.At("Hero", 3.0f, 1.0f);
            // A negative x scale makes the root face left, so with UseFacing the x offset is
            // subtracted: 3 - 2 = 1, while y is 1 + 0.5 = 1.5.
            root.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);

            Host.Fsm(new Storybook.ActionScript.SpawnGfxEffect
            {
                GfxEffectName = "Spark", RootSpawningGO = root, UseFacing = true, Delay = 0.0f,
                GfxPositionOffsetX = 2.0f, GfxPositionOffsetY = 0.5f,
            });
            EngineLoop.RunFrame();
            SimpleGfxEffect spawned = effects.GetComponentInChildren<SimpleGfxEffect>();
            Assert.NotNull(spawned);
            Assert.Equal(new Vector3(1.0f, 1.5f, 0.0f), spawned.transform.position);
            Assert.Equal("burst", spawned.GetComponent<SkeletonAnimation>().state.GetCurrent(0).Animation.Name);

            // The spawned object is deactivated once the burst animation has ended.
            Assert.True(Host.RunUntil(() => !spawned.gameObject.activeSelf, 20));
        }
    
        private static Fader LevelFader()
        {
            GameObject go = new GameObject("LevelFader");
            // The object is inactive while Fader is added and given its skeleton, so Fader starts
            // with FadeInComponent already set.
            go.SetActive(false);
            SkeletonAnimation skeleton = go.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = Host.Skeleton("out", 0.1f, "in", 0.1f);
            Fader fader = go.AddComponent<Fader>();
            fader.FadeInComponent = skeleton;
            go.SetActive(true);
            // Registers this fader in EffectSystem's private m_levelFader field, which the
            // FaderTrigger actions are expected to drive.
            Host.Build<EffectSystem>(e => Host.Set(e, "m_levelFader", fader));
            return fader;
        }

        [Fact]
        public void FaderTriggerFadesInAndHoldsBlackThenFadesOutAndReportsEachEnd()
        {
            Fader fader = LevelFader();
            EngineLoop.RunFrame();
            // The first state fades in at double speed and raises BLACK; the BLACK state then
            // fades out at half speed and raises CLEAR.
            PlayMakerFSM fsm = Host.Fsm(new GameObject("Owner"), new FsmStateAction[]
            {
                new HutongGames.PlayMaker.Actions.FaderTrigger { triggerFadeIn = true, triggerFadeOut = false, timeScale = 2.0f, color = Color.black, fadeCompleted = FsmEvent.GetFsmEvent("BLACK") },
            }, "BLACK", "CLEAR");
            fsm.Fsm.GetState("BLACK").AddActions(new HutongGames.PlayMaker.Actions.FaderTrigger { triggerFadeIn = false, triggerFadeOut = true, timeScale = 0.5f, color = Color.black, fadeCompleted = FsmEvent.GetFsmEvent("CLEAR") });
            fsm.Fsm.GetState("BLACK").AddTransition("CLEAR", "CLEAR");

            EngineLoop.RunFrame();
            Assert.True(fader.IsFading());
            // During the fade-in the skeleton runs at the action's timeScale of 2.
            Assert.Equal(2.0f, fader.FadeInComponent.timeScale);
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "CLEAR", 30));
            // CLEAR can be entered while the fader still reports fading, so a few more frames are
            // allowed before checking that the time scale is back at 1.
            Assert.True(Host.RunUntil(() => !fader.IsFading(), 5));
            Assert.Equal(1.0f, fader.FadeInComponent.timeScale);
        }

        [Fact]
        public void FaderHoldsItsCallbacksWhileTheGameIsPausedAndWaitsTheBlackTime()
        {
            GameState gameState = Host.Build<GameState>();
            Host.Build<GamePauseManager>();
            Fader fader = LevelFader();
            EngineLoop.RunFrame();
            List<string> calls = new List<string>();

            // The three callbacks mark the fade-in end, the fade-out start and the fade-out end,
            // with 0.2 as the black hold between them.
            fader.DoFadeIn(() => calls.Add("in"), () => calls.Add("out starts"), () => calls.Add("out"), 0.2f);
            // Pausing right after the start must freeze the fade, so twenty frames pass with no
            // callback.
            gameState.SetPauseMenuState();
            for (int i = 0; i < 20; i++)
            {
                EngineLoop.RunFrame();
            }
            Assert.Empty(calls);

            gameState.SetGameState();
            // After unpausing the fade-in completes first; five more frames show that the black
            // hold keeps the fade-out from starting at once.
            Assert.True(Host.RunUntil(() => calls.Count == 1, 20));
            for (int i = 0; i < 5; i++)
            {
                EngineLoop.RunFrame();
            }
            Assert.Equal(new[] { "in" }, calls);
            Assert.True(Host.RunUntil(() => calls.Count == 3, 40));
            Assert.Equal(new[] { "in", "out starts", "out" }, calls);
            Assert.False(fader.IsFading());
        }
    
        private static EffectSystem Effects(GameObject prefab)
        {
            // One pooled copy per prefab, so a second spawn can only return a copy once the first
            // has been freed.
            return Host.Build<EffectSystem>(e => Host.Set(e, "m_effectPools", new List<ObjectPool> { new ObjectPool { prefab = prefab, poolSize = 1 } }));
        }

        [Fact]
        public void SpawnParticleActionPlaysPooledParticlesAtTheOffsetUntilTheyDieOut()
        {
            GameObject prefab = new GameObject("Dust");
            prefab.SetActive(false);
            ParticleSystem particles = prefab.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.loop = false;
            main.duration = 0.1f;
            main.startLifetime = 0.1f;
            // Non-looping with a short duration and lifetime, so the particles die out on their
            // own.
            prefab.AddComponent<ParticleEffect>().particleSystem = particles;
            EffectSystem effects = Effects(prefab);
            GameObject root = Host.At("Hero", 3.0f, 1.0f);

            Host.Fsm(new Storybook.ActionScript.SpawnParticle { ParticleName = "Dust", RootSpawningGO = root, ParticlePositionOffsetX = 2.0f, ParticlePositionOffsetY = 0.5f });
            EngineLoop.RunFrame();
            ParticleEffect spawned = effects.GetComponentInChildren<ParticleEffect>();
            Assert.NotNull(spawned);
            // No facing here: x is 3 + 2 = 5 and y is 1 + 0.5 = 1.5.
            Assert.Equal(new Vector3(5.0f, 1.5f, 0.0f), spawned.transform.position);
            Assert.True(spawned.particleSystem.isPlaying);

            // When the particles have died out the effect's object is deactivated.
            Assert.True(Host.RunUntil(() => !spawned.gameObject.activeSelf, 30));
        }

        [Fact]
        public void SpawnTintEffectActionTintsTheCharactersMaterialAndFinishesWhenTheTintEnds()
        {
            GameObject prefab = new GameObject("Flash");
            prefab.SetActive(false);
            prefab.AddComponent<TintEffect>().Items.Add(new Tint
            {
                StartColor = Color.white, TargetColor = Color.red, Duration = 0.1f, Curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f),
            });
            Effects(prefab);
            MaterialProperties material = Host.Build<MaterialProperties>(m =>
            {
                m.gameObject.AddComponent<SpriteRenderer>();
                Host.Set(m, "m_materialPropList", new List<MaterialProperties.MaterialProp>
                {
                    new MaterialProperties.MaterialProp { displayName = "_color", propName = "_color", propType = MaterialProperties.PropType.Color, propValue = Color.white },
                });
            }, "Body");
            // The character's animator sits on the Body object that holds the material properties,
            // the same object whose colour the tint changes.
            Character hero = Host.Build<Character>(c => c.animator = material.gameObject.AddComponent<Animator>());

            PlayMakerFSM fsm = Host.Fsm(hero.gameObject, new FsmStateAction[]
            {
                new HutongGames.PlayMaker.Actions.SpawnTintEffectAction { tintId = "Flash", waitForTintToEnd = true, finishEvent = FsmEvent.GetFsmEvent("TINTED") },
            }, "TINTED");
            // RunUntil with a predicate that is never true just runs four frames.
            Host.RunUntil(() => false, 4);
            Assert.Equal("Act", fsm.ActiveStateName);
            Color midway = material.GetProperty(new ObjectId("_color", ObjectId.Usage.Shader)).propValue;
            // Midway from white to red, red stays at 1 while green has dropped below 1.
            Assert.True(midway.g < 1.0f && midway.r == 1.0f);

            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "TINTED", 20));
            // When the tint ends the colour is back to white.
            Assert.Equal((Vector4)Color.white, material.GetProperty(new ObjectId("_color", ObjectId.Usage.Shader)).propValue);
        }
    
        [Fact]
        public void OLOGfxEffectRunsFromOnToOffAndFreesItsPooledCopyAtTheEndState()
        {
            GameObject prefab = new GameObject("Shield");
            prefab.SetActive(false);
            Animator animator = prefab.AddComponent<Animator>();
            // Hidden goes to Loop on the On trigger, Loop goes to Fade on Off, and Fade moves on
            // to End by itself.
            animator.AddState("Hidden");
            animator.AddState("Loop");
            animator.AddState("Fade", 0.04f);
            animator.AddState("End");
            animator.AddTransition("Hidden", "Loop", "On");
            animator.AddTransition("Loop", "Fade", "Off");
            animator.AddTransition("Fade", "End");
            prefab.AddComponent<SpriteRenderer>();
            prefab.AddComponent<OLOGfxEffect>().animator = animator;
            EffectSystem effects = Effects(prefab);

            GameObject first = effects.SpawnOLOGfxEffect(new ObjectId("Shield"), new Vector3(1.0f, 2.0f, 0.0f), Quaternion.identity);
            OLOGfxEffect effect = first.GetComponent<OLOGfxEffect>();
            // Three frames let the effect reach Loop.
            Host.RunUntil(() => false, 3);
            Assert.True(effect.IsPlaying);
            Assert.True(effect.animator.GetCurrentAnimatorStateInfo(0).IsName("Loop"));

            // Stopping drives the animator through Fade to End, where the effect frees its pooled
            // copy.
            effect.StopAnimation();
            Assert.True(Host.RunUntil(() => !first.activeSelf, 20));
            Assert.False(effect.IsPlaying);
            // With a pool of one, the next spawn returning the same object proves that the copy
            // was freed.
            Assert.Same(first, effects.SpawnOLOGfxEffect(new ObjectId("Shield"), Vector3.zero, Quaternion.identity));
        }

        [Fact]
        public void StunEffectFollowsItsTargetAndIsFinishedOnceItsFadeOutTintEnds()
        {
            GameObject stars = new GameObject("Stars");
            stars.SetActive(false);
            StunEffect stun = stars.AddComponent<StunEffect>();
            // FadeOutFx names the second pool, whose tint fades white to clear when the stun fades
            // out.
            stun.FadeOutFx = new ObjectId("Fade");
            GameObject fade = new GameObject("Fade");
            fade.SetActive(false);
            fade.AddComponent<TintEffect>().Items.Add(new Tint { StartColor = Color.white, TargetColor = Color.clear, Duration = 0.1f, Curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f) });
            Host.Build<EffectSystem>(e => Host.Set(e, "m_effectPools", new List<ObjectPool>
            {
                new ObjectPool { prefab = stars, poolSize = 1 },
                new ObjectPool { prefab = fade, poolSize = 1 },
            }));
            GameObject enemy = Host.At("Enemy", 4.0f, 2.0f);
            MaterialProperties material = Host.Build<MaterialProperties>(m =>
            {
                m.gameObject.AddComponent<SpriteRenderer>();
                Host.Set(m, "m_materialPropList", new List<MaterialProperties.MaterialProp>
                {
                    new MaterialProperties.MaterialProp { displayName = "_color", propName = "_color", propType = MaterialProperties.PropType.Color, propValue = Color.white },
                });
            });

            // The stun is given the enemy's transform to follow, so moving the enemy to x 6 must
            // carry the stun along after a frame.
            StunEffect spawned = EffectSystem.Instance.SpawnStunEffect(new ObjectId("Stars"), enemy.transform);
            spawned.materialProperty = material;
            enemy.transform.position = new Vector3(6.0f, 2.0f, 0.0f);
            EngineLoop.RunFrame();
            Assert.Equal(enemy.transform.position, spawned.transform.position);
            Assert.False(spawned.IsFinished());

            spawned.FadeOut();
            EngineLoop.RunFrame();
            // One frame after FadeOut the fade tint is still running, so the stun is not yet
            // finished.
            Assert.False(spawned.IsFinished());
            Assert.True(Host.RunUntil(() => spawned.IsFinished(), 20));
            // Reset deactivates the stun's object.
            spawned.Reset();
            Assert.False(spawned.gameObject.activeSelf);
        }
    
        [Fact]
        public void ParticlesOnPathFlyFromStartToEndInTheTimeAndStopEmittingThere()
        {
            GameObject prefab = new GameObject("Soul");
            prefab.SetActive(false);
            PathFollower follower = prefab.AddComponent<PathFollower>();
            follower.particle = prefab.AddComponent<ParticleSystem>();
            EffectSystem effects = Effects(prefab);

            // The soul flies from x 0 to x 10 in 0.2; it starts at the start point, emitting, and
            // only moves once a frame has run.
            Transform soul = effects.SpawnParticlesOnPath(new ObjectId("Soul"), new Vector3(0.0f, 0.0f, 0.0f), new Vector3(10.0f, 0.0f, 0.0f), 0.2f);
            PathFollower spawned = soul.GetComponent<PathFollower>();
            Assert.Equal(Vector3.zero, soul.position);
            Assert.True(spawned.particle.isEmitting);
            EngineLoop.RunFrame();
            Assert.NotEqual(Vector3.zero, soul.position);

            // At the end the follower disables itself, sits exactly at the end point and stops
            // emitting.
            Assert.True(Host.RunUntil(() => !spawned.enabled, 20));
            Assert.Equal(new Vector3(10.0f, 0.0f, 0.0f), soul.position);
            Assert.False(spawned.particle.isEmitting);
        }
    
        private static MaterialProperties Material(GameObject go, Color color, params MaterialProperties.MaterialProp[] more)
        {
            // The object is deactivated while MaterialProperties is added and its private prop
            // list is set, then its previous active state is restored, so activation sees the
            // list.
            bool active = go.activeSelf;
            go.SetActive(false);
            go.AddComponent<SpriteRenderer>();
            MaterialProperties material = go.AddComponent<MaterialProperties>();
            List<MaterialProperties.MaterialProp> props = new List<MaterialProperties.MaterialProp>
            {
                new MaterialProperties.MaterialProp { displayName = "_color", propName = "_color", propType = MaterialProperties.PropType.Color, propValue = color },
            };
            // The _color colour property always comes first, followed by any extra properties.
            props.AddRange(more);
            Host.Set(material, "m_materialPropList", props);
            go.SetActive(active);
            return material;
        }

        private static Tint Fade(Color from, Color to)
        {
            // A linear tint from one colour to another over a Duration of 0.06.
            return new Tint { StartColor = from, TargetColor = to, Duration = 0.06f, Curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f) };
        }

        [Fact]
        public void ScalableEffectFitsTheTargetsColliderFollowsItAndStopsAfterItsFadeOut()
        {
            GameObject prefab = new GameObject("Freeze");
            prefab.SetActive(false);
            SkeletonAnimation skeleton = prefab.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = Host.Skeleton("ice", 0.1f);
            skeleton.AnimationName = "ice";
            Material(prefab, Color.white);
            // The sprite renderer added by Material is turned off, and the mesh renderer's local
            // bounds of 2 by 1 are what the effect is measured against.
            prefab.GetComponent<SpriteRenderer>().enabled = false;
            prefab.AddComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, new Vector3(2.0f, 1.0f, 0.0f));
            TintEffect tint = prefab.AddComponent<TintEffect>();
            tint.Items.Add(Fade(Color.white, Color.clear));
            ScalableEffect effect = prefab.AddComponent<ScalableEffect>();
            effect.tintEffect = tint;
            effect.materialProperties = prefab.GetComponent<MaterialProperties>();
            effect.depthOfSpawn = 7;
            EffectSystem effects = Effects(prefab);
            GameObject enemy = Host.At("Enemy", 3.0f, 1.0f);
            BoxCollider2D box = enemy.AddComponent<BoxCollider2D>();
            // A 4 by 4 box with a y offset of 1 on an enemy at (3, 1).
            box.size = new Vector2(4.0f, 4.0f);
            box.offset = new Vector2(0.0f, 1.0f);
            EngineLoop.RunFrame();

            // Spawns with a y offset of 0.5; after the enemy moves to (5, 1) the effect follows
            // it.
            ScalableEffect spawned = effects.SpawnScalableEffect(new ObjectId("Freeze"), enemy, new Vector2(0.0f, 0.5f)).GetComponent<ScalableEffect>();
            enemy.transform.position = new Vector3(5.0f, 1.0f, 0.0f);
            EngineLoop.RunFrame();
            // Scale is the collider size over the mesh bounds, 4 / 2 = 2 and 4 / 1 = 4; y is 1 + 1
            // + 0.5 = 2.5 from the enemy y, the box offset and the spawn offset; depthOfSpawn
            // becomes the sorting order.
            Assert.Equal(new Vector3(2.0f, 4.0f, 0.0f), spawned.transform.localScale);
            Assert.Equal(new Vector3(5.0f, 2.5f, 0.0f), spawned.transform.position);
            Assert.Equal(7, spawned.GetComponent<MeshRenderer>().sortingOrder);
            Assert.Equal("ice", spawned.GetComponent<SkeletonAnimation>().state.GetCurrent(0).Animation.Name);
            Assert.True(spawned.IsPlaying);

            spawned.FadeOut();
            Assert.True(Host.RunUntil(() => !spawned.gameObject.activeSelf, 20));
            Assert.False(spawned.IsPlaying);
            // After the fade-out the effect is inactive and both its playing flag and its
            // fade-out-started flag are cleared.
            Assert.False(spawned.FadeOutStarted);
        }

        [Fact]
        public void LightAnimationPulsesTheColorsAlphaThatMaterialPropertiesWritesToTheRenderer()
        {
            GameObject lamp = new GameObject("Lamp");
            lamp.SetActive(false);
            // The colour alpha is 0.8, and a float _glow property is added after it.
            MaterialProperties material = Material(lamp, new Color(1.0f, 1.0f, 1.0f, 0.8f),
                new MaterialProperties.MaterialProp { displayName = "_glow", propName = "_glow", propType = MaterialProperties.PropType.Float, propValue = Vector4.one });
            LightAnimation light = lamp.AddComponent<LightAnimation>();
            light.attenuanceAnimation = LightAnimation.AttenuanceAnimation.SINUSOIDAL;
            light.attenuanceAnimationSpeed = 20.0f;
            lamp.SetActive(true);
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            SpriteRenderer renderer = lamp.GetComponent<SpriteRenderer>();
            float low = 1.0f;
            float high = 0.0f;
            // Over forty frames the lowest and highest alpha written into the renderer's property
            // block are tracked.
            for (int i = 0; i < 40; i++)
            {
                EngineLoop.RunFrame();
                renderer.GetPropertyBlock(block);
                low = Mathf.Min(low, block.GetColor("_color").a);
                high = Mathf.Max(high, block.GetColor("_color").a);
            }
            // The sinusoidal pulse must dip to between 0.39 and 0.5 and rise to between 0.7 and
            // 0.81, staying at or below the configured 0.8.
            Assert.InRange(low, 0.39f, 0.5f);
            Assert.InRange(high, 0.7f, 0.81f);

            // The propId is copied so SetProperty targets _glow, and only x of the Vector4 is
            // expected to reach a float property, so 0.3 comes through and the 9s do not.
            MaterialProperties.MaterialProp glow = new MaterialProperties.MaterialProp { propValue = new Vector4(0.3f, 9.0f, 9.0f, 9.0f) };
            glow.propId = material.GetProperty(new ObjectId("_glow", ObjectId.Usage.Shader)).propId;
            material.SetProperty(glow);
            // STATIC stops the pulse, and the alpha returns to exactly 0.8.
            light.attenuanceAnimation = LightAnimation.AttenuanceAnimation.STATIC;
            EngineLoop.RunFrame();
            renderer.GetPropertyBlock(block);
            Assert.Equal(0.3f, block.GetFloat("_glow"));
            Assert.Equal(0.8f, block.GetColor("_color").a);
        }

        [Fact]
        public void TintEffectRepeatsItsTintsCallsItsEndOnceAndRestoresTheStartColorWhenStopped()
        {
            MaterialProperties material = Material(new GameObject("Body"), Color.white);
            MaterialProperties.MaterialProp color = material.GetProperty(new ObjectId("_color", ObjectId.Usage.Shader));
            TintEffect tint = new GameObject("Flash").AddComponent<TintEffect>();
            tint.Items.Add(Fade(Color.white, Color.red));
            tint.Items.Add(Fade(Color.red, Color.white));
            // Two 0.06 tints, white to red and back, repeated twice.
            tint.RepetitionCount = 2;
            int ends = 0;
            EngineLoop.RunFrame();

            // Starting flags the tint as no longer new, and the end callback counts how often it
            // fires.
            tint.ConfigureAndStart(material, () => ends++);
            Assert.False(tint.IsNew());
            int frames = 0;
            while (ends == 0 && frames < 50)
            {
                EngineLoop.RunFrame();
                frames++;
            }
            Assert.Equal(1, ends);
            // The end must come once within 12 to 20 frames, and five more frames must not call it
            // again.
            Assert.InRange(frames, 12, 20);
            Host.RunUntil(() => false, 5);
            Assert.Equal(1, ends);
            Assert.False(tint.IsRunning());

            // Restarted without a callback; stopping it midway must put the colour back to white
            // at once.
            tint.ConfigureAndStart(material);
            Host.RunUntil(() => false, 2);
            Assert.NotEqual((Vector4)Color.white, color.propValue);
            tint.StopAndClear();
            Assert.Equal((Vector4)Color.white, color.propValue);
            Assert.False(tint.IsRunning());
        }

        [Fact]
        public void BaloonEffectColorsTheBalloonAndScalesItInAndOutCallingBackAtEachEnd()
        {
            GameObject balloon = new GameObject("Balloon", typeof(RectTransform));
            MaterialProperties material = Material(new GameObject("Bubble"), Color.white);
            BaloonEffect effect = balloon.AddComponent<BaloonEffect>();
            effect.Configuration = new BaloonEffect.BaloonConfiguration { CompletionTime = 0.1f, EaseKind = DTEasingFunctions.Functions.Linear };
            effect.BalloonMaterialProperties = material;
            effect.Text = balloon.AddComponent<TMPro.TextMeshProUGUI>();
            List<string> calls = new List<string>();
            // Configure sets the material colour to the given rgb with alpha forced to 1.
            effect.Configure(new Vector4(0.2f, 0.4f, 0.6f, 0.0f));
            Assert.Equal(new Vector4(0.2f, 0.4f, 0.6f, 1.0f), material.GetProperty(new ObjectId("_color", ObjectId.Usage.Shader)).propValue);
            // Starting from zero scale, FadeIn grows the balloon, so one frame in its scale lies
            // between 0 and 1.
            effect.GotoZeroScale();

            effect.FadeIn(() => calls.Add("in"));
            EngineLoop.RunFrame();
            Assert.InRange(balloon.transform.localScale.x, 0.01f, 0.99f);
            Assert.True(Host.RunUntil(() => calls.Count == 1, 10));
            Assert.Equal(Vector3.one, balloon.transform.localScale);
            // Once the fade-in ends the effect disables itself until the next fade.
            Assert.False(effect.enabled);

            effect.FadeOut(() => calls.Add("out"));
            Assert.True(Host.RunUntil(() => calls.Count == 2, 10));
            // FadeOut shrinks x and y to zero but keeps z at 1.
            Assert.Equal(new Vector3(0.0f, 0.0f, 1.0f), balloon.transform.localScale);
            Assert.Equal(new[] { "in", "out" }, calls);
        }
}
}
