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
            EffectSystem effects = Host.Build<EffectSystem>(e => Host.Set(e, "m_effectPools", new List<ObjectPool> { new ObjectPool { prefab = prefab, poolSize = 1 } }));
            GameObject root = Host.At("Hero", 3.0f, 1.0f);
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

            Assert.True(Host.RunUntil(() => !spawned.gameObject.activeSelf, 20));
        }
    }
}
