/*
 * Puts character, combat and brigade actions into PlayMaker FSM states and then checks the
 * character, brigade or special manager they changed. The world is reset with ResetBrigadeWorld
 * both before and after each test. The Fsm helper's first state enters on the frame it runs.
 * States added afterwards are entered with SetState or through an event, and the assertions follow
 * straight away because entering a state runs its actions in list order during that call.
 */
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    /// <summary>The character, combat and brigade actions, each run by an FSM state entering.</summary>
    public class CharacterActionsTests : IDisposable
    {
        public CharacterActionsTests()
        {
            Host.ResetBrigadeWorld();
        }

        public void Dispose()
        {
            Host.ResetBrigadeWorld();
        }

        /// <summary>An FSM on the owner whose first state holds the actions; it enters at the next frame.</summary>
        private static PlayMakerFSM Fsm(GameObject owner, params FsmStateAction[] actions)
        {
            PlayMakerFSM fsm = owner.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Run", actions);
            // This frame is what enters the first state, so callers can assert on its actions as
            // soon as the helper returns.
            EngineLoop.RunFrame();
            return fsm;
        }

        [Fact]
        public void DamageParryProtectionInvulnerabilityAndDeathActions()
        {
            Host.BuildBrigade();
            Character goblin = Host.BuildCharacter("Goblin", CharacterGroup.OTHER, Vector3.zero);
            // The goblin gets a single protection module with the id "Shield" for
            // ProtectionEnabler to find by name.
            goblin.parryModule.protectionModuleList = new[] { new ProtectionModule { protectionModuleId = new ObjectId("Shield") } };
            PlayMakerFSM fsm = goblin.gameObject.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Guard",
                new DamageEnabler { CharacterGameObject = new FsmOwnerDefault(), EnableDamage = false, revertOnExit = true },
                new ParryEnabler { CharacterGameObject = new FsmOwnerDefault(), enableParry = true },
                new ProtectionEnabler { CharacterGameObject = new FsmOwnerDefault(), protectionModuleId = "Shield", enableProtection = true },
                new SetCharacterInvulnerable { charaGameObject = new FsmOwnerDefault(), invulnerable = true, revertOnExit = true })
                .AddTransition("DIE", "Die");
            // The variable is added to the FSM's own variables, where IsCharacterDead stores its
            // result.
            FsmBool dead = fsm.Fsm.Variables.AddVariable(new FsmBool("dead"));
            // SetCharacterDead runs before IsCharacterDead, so the check sees a dead character and
            // sends GONE. That event moves the FSM on to Gone within the same call.
            fsm.Fsm.AddState("Die",
                new SetCharacterDead { charaGameObject = new FsmOwnerDefault(), criticalDeath = true },
                new IsCharacterDead { charaGameObject = new FsmOwnerDefault(), storeValue = dead, sendEventOnDead = FsmEvent.GetFsmEvent("GONE") })
                .AddTransition("GONE", "Gone");
            fsm.Fsm.AddState("Gone");
            EngineLoop.RunFrame();

            Assert.False(goblin.DamageEnabled);
            Assert.True(goblin.parryModule.Enable);
            Assert.True(goblin.parryModule.protectionModuleList[0].moduleEnabled);
            Assert.True(goblin.IsInvulnerable);
            // With damage disabled and the goblin invulnerable, the attack is refused and
            // ReceiveAttack returns false.
            Assert.False(goblin.ReceiveAttack(new AttackInfo { Damage = 5.0f }));

            // Leaving Guard undoes its revertOnExit actions, which is why invulnerability is off
            // again. Damage was also set with revertOnExit, but only invulnerability is checked.
            fsm.SendEvent("DIE");
            Assert.False(goblin.IsInvulnerable);
            Assert.True(goblin.IsDead);
            Assert.Equal(DeathType.CRITICAL, goblin.DeathType);
            Assert.True(dead.Value);
            Assert.Equal("Gone", fsm.ActiveStateName);
        }

        [Fact]
        public void FreezeStunAndBerserkerHitActions()
        {
            Host.BuildBrigade();
            Character goblin = Host.BuildCharacter("Goblin", CharacterGroup.OTHER, Vector3.zero, c =>
            {
                c.FreezeMask = BitMask.CUSTOM_BITMASK_2;
                c.StunMask = BitMask.CUSTOM_BITMASK_3;
            });
            // Starting from FreezeRotation gives the recovery step a known value that the freeze
            // must restore.
            goblin.RigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;
            FsmFloat freezeMask = new FsmFloat("freeze");
            FsmFloat stunMask = new FsmFloat("stun");
            FsmBool berserk = new FsmBool("berserk");
            FsmBool onGround = new FsmBool("ground");
            int frozenFor = 0;
            goblin.freezeEvent.freezeEvent.AddListener(p => frozenFor++);
            // This FSM starts with an empty state. The hit and stun are applied before any action
            // state exists, so the actions can read them.
            PlayMakerFSM fsm = Fsm(goblin.gameObject);
            // This is a berserker hit in velocity mode carrying a freeze of 2 seconds.
            // HitByBerseker and the freeze actions then read it back.
            goblin.ReceiveAttack(new AttackInfo { FromBerseker = true, Mode = DamageMode.VELOCITY, FreezeInfo = new FreezeInfo { freezeDuration = 2.0f } });
            goblin.SetStunned();
            fsm.Fsm.AddState("Hit",
                new HitByBerseker { charaGameObject = new FsmOwnerDefault(), storeValue = berserk },
                new FreezeFsmAction { CharaFSMGameObject = goblin.gameObject },
                new GetCharaFreezeMaskFsmAction { CharaFSMGameObject = goblin.gameObject, FreezeVariableFSM = freezeMask },
                new GetCharaStunMaskFsmAction { CharaFSMGameObject = goblin.gameObject, StunVariableFSM = stunMask },
                new ActivateAwakeningFsmAction { CharaFSMGameObject = goblin.gameObject },
                new GetCharacterCollisionInfo { gameObject = new FsmOwnerDefault(), storeIsOnGround = onGround, storeIsOnWallLeft = new FsmBool(), storeIsOnWallRight = new FsmBool() });
            fsm.Fsm.SetState("Hit");
            Assert.True(berserk.Value);
            Assert.True(goblin.IsFreezed);
            // The freeze event's listener counts its calls. One call shows the goblin was frozen
            // once, not once by the hit and again by FreezeFsmAction.
            Assert.Equal(1, frozenFor);
            Assert.Equal(RigidbodyConstraints2D.FreezeAll, goblin.RigidBody.constraints);
            // The masks are compared as floats because the actions store them in FsmFloat
            // variables.
            Assert.Equal((float)BitMask.CUSTOM_BITMASK_2, freezeMask.Value);
            Assert.Equal((float)BitMask.CUSTOM_BITMASK_3, stunMask.Value);
            Assert.True(goblin.IsAwakeningFromStun);
            Assert.True(onGround.Value);

            fsm.Fsm.AddState("Recover",
                new ResetFreezeFsmAction { CharaFSMGameObject = goblin.gameObject },
                new ResetStunFsmAction { CharaFSMGameObject = goblin.gameObject });
            fsm.Fsm.SetState("Recover");
            Assert.False(goblin.IsFreezed);
            Assert.False(goblin.IsStunned);
            // Resetting the freeze returns the constraints to the FreezeRotation value set before
            // the hit.
            Assert.Equal(RigidbodyConstraints2D.FreezeRotation, goblin.RigidBody.constraints);
        }

        [Fact]
        public void ChaseAndFacingActions()
        {
            Brigade brigade = Host.BuildBrigade();
            Character hero = brigade.GetCharacterAt(0);
            Character goblin = Host.BuildCharacter("Goblin", CharacterGroup.OTHER, new Vector3(5.0f, 0.0f, 0.0f));
            FsmGameObject chased = new FsmGameObject("chased");
            Fsm(goblin.gameObject,
                new SetChasedCharacter { charaGameObject = new FsmOwnerDefault(), chasedGameObject = hero.gameObject },
                new GetChasedCharacter { charaGameObject = new FsmOwnerDefault(), chasedGameObject = chased },
                new FaceTowardsGameObject { charaGameObject = new FsmOwnerDefault(), target = hero.gameObject });
            Assert.Same(hero, goblin.ChasedCharacter);
            Assert.Same(hero.gameObject, chased.Value);
            // Facing is read from the sign of localScale.x. The goblin is built at x = 5 and turns
            // toward the hero, which gives -1.
            Assert.Equal(-1.0f, goblin.transform.localScale.x);

            PlayMakerFSM fsm = goblin.GetComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Right", new FaceTowardsPosition { charaGameObject = new FsmOwnerDefault(), target = new Vector3(9.0f, 0.0f, 0.0f) });
            // Position (9, 0) lies to the goblin's right, so the scale becomes +1.
            fsm.Fsm.SetState("Right");
            Assert.Equal(1.0f, goblin.transform.localScale.x);
            fsm.Fsm.AddState("Left", new SetEnemyFacing { charaGameObject = new FsmOwnerDefault(), enemySide = new FsmEnum("side", typeof(CharacterSide), (int)CharacterSide.LEFT) });
            fsm.Fsm.SetState("Left");
            Assert.Equal(-1.0f, goblin.transform.localScale.x);
        }

        [Fact]
        public void BrigadeCenterAndSpecialUnlockActions()
        {
            // The callback adds a "Dash" skill to the special manager while the three-member
            // brigade is built, so the unlock action has a skill to find.
            Brigade brigade = Host.BuildBrigade(3, b => SpecialManager.Instance.skillList.Add(new Skill { specialId = new ObjectId("Dash") }));
            FsmVector3 center = new FsmVector3("center");
            PlayMakerFSM fsm = Fsm(new GameObject("Director"),
                new GetAvgCharaCenterOfMass { brigadeStringReference = "Brigade", storeValue = center },
                new UnlockBrigadeSpecialAction { specialName = "Dash", unlock = true });
            // The stored centre must equal the active formation's own average, converted to
            // Vector3 to match the FsmVector3.
            Assert.Equal((Vector3)brigade.GetFormationManager().GetActiveFormation().GetAvgCharaCenterOfMass(), center.Value);
            Assert.True(SpecialManager.Instance.GetSpecialById(new ObjectId("Dash")).IsUnlocked());
            // A later state using unlock = false locks the same special again. This shows the
            // action sets the flag both ways and does not only unlock.
            fsm.Fsm.AddState("Lock", new UnlockBrigadeSpecialAction { specialName = "Dash", unlock = false });
            fsm.Fsm.SetState("Lock");
            Assert.False(SpecialManager.Instance.GetSpecialById(new ObjectId("Dash")).IsUnlocked());
        }
    }
}
