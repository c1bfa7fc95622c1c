using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Storybook.BulletSystem;
using Storybook.BulletSystem.ActionScripts;
using Storybook.BulletSystem.FireParams;
using Storybook.BulletSystem.FireParams.FSM;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Storybook.Tests
{
    public class BulletsTests : IDisposable
    {
        private const int HERO = 8;
        private readonly GameDB m_db;

        public BulletsTests()
        {
            Host.ResetWorld();
            m_db = Host.Layers(HERO, HERO + 1);
        }

        public void Dispose()
        {
            Object.DestroyImmediate(m_db);
            Host.ResetWorld();
        }

        private static StraightFireActionScript StraightFire(string id, float speed, Vector3 from, Vector3 to)
        {
            StraightFireActionScript fire = new StraightFireActionScript { toSpawn = id, usePrefabParameters = false };
            fire.parameters = new FsmStraightBulletFireParamsWithTransform
            {
                origin = new FsmGameObject(), target = new FsmGameObject(),
                originPosition = new FsmVector3 { Value = from }, originRotation = 0f,
                targetPosition = new FsmVector3 { Value = to }, targetRotation = 0f,
                immediateRespawn = false, speed = speed, maxDistance = 50f,
            };
            return fire;
        }

        private static StraightFireBullet Flying()
        {
            foreach (StraightFireBullet bullet in Object.FindObjectsOfType<StraightFireBullet>())
            {
                return bullet;
            }
            return null;
        }

        [Fact]
        public void StraightFireActionFiresAPooledBulletThatFliesHitsAndEnds()
        {
            Host.Bullets(2, Host.StraightBulletPrefab("Shot", HERO, 1f));
            Character hero = Host.Target("Hero", HERO, new Vector2(5f, 0f));
            Host.Fsm("Fire", StraightFire("Shot", 10f, Vector3.zero, new Vector3(5f, 0f, 0f))).SendEvent("GO");

            StraightFireBullet bullet = Flying();
            Assert.NotNull(bullet);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.True(bullet.transform.position.x > 0.1f && bullet.BodyComponent.velocity.x == 10f);

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, bullet.ColliderComponent, hero.GetComponent<Collider2D>());
            Assert.True(hero.ReceivedAttackInfo.IsValid);
            Assert.Equal(3f, hero.ReceivedAttackInfo.Damage);
            Assert.Equal(Vector2.zero, bullet.BodyComponent.velocity);
            Assert.True(Host.RunUntil(() => !bullet.gameObject.activeSelf, 20));
        }

        [Fact]
        public void PrefabParametersAreUsedAfterAPooledBulletFlewWithTheStatesParameters()
        {
            Host.Bullets(1, Host.StraightBulletPrefab("Shot", HERO, 2f));
            StraightFireActionScript fire = StraightFire("Shot", 10f, Vector3.zero, Vector3.right);
            PlayMakerFSM fsm = Host.Fsm("Fire", fire);
            fsm.SendEvent("GO");
            Assert.Equal(10f, Flying().BodyComponent.velocity.magnitude);

            fire.usePrefabParameters = true;
            fsm.SendEvent("BACK");
            fsm.SendEvent("GO");
            StraightFireBullet bullet = Flying();
            Assert.Equal(2f, bullet.BodyComponent.velocity.magnitude);

            // An id with no pool fires nothing.
            Assert.Null(Storybook.BulletSystem.BulletSystem.Instance.Fire(new ObjectId("NoSuchShot", ObjectId.Usage.Animator), null));
        }

        [Fact]
        public void StraightBulletEndsAtItsMaxDistanceAndFiringBaseUsesItsOwnParameters()
        {
            Host.Bullets(1, Host.StraightBulletPrefab("Shot", HERO, 2f));
            StraightBulletFire gun = Host.Build<StraightBulletFire>(g =>
            {
                g.bulletId = new ObjectId("Shot", ObjectId.Usage.Animator);
                g.straightBulletFireParams = new StraightBulletFireParams { speed = 10f, maxDistance = 1f, TargetPosition = Vector3.left };
            });
            EngineLoop.RunFrame();
            gun.DoFire();
            StraightFireBullet bullet = Flying();
            Assert.Equal(-10f, bullet.BodyComponent.velocity.x);
            Assert.True(Host.RunUntil(() => !bullet.gameObject.activeSelf, 30));
            Assert.InRange(bullet.transform.position.x, -1.3f, -0.9f);
        }

        [Fact]
        public void DisableAllBulletsStatePutsAwayEveryFlyingBullet()
        {
            Host.Bullets(2, Host.StraightBulletPrefab("Shot", HERO, 2f));
            PlayMakerFSM fsm = Host.Fsm("Fire", StraightFire("Shot", 1f, Vector3.zero, Vector3.right));
            fsm.SendEvent("GO");
            fsm.SendEvent("BACK");
            fsm.SendEvent("GO");
            Assert.Equal(2, Object.FindObjectsOfType<StraightFireBullet>().Length);

            Host.Fsm("Clear", new DisableAllBullets()).SendEvent("GO");
            Assert.Empty(Object.FindObjectsOfType<StraightFireBullet>());
        }
    }
}
