/*
 * Exercises the brigade's combat rules from end to end: damage, parrying and shields, stun and
 * petrify masks, death and quick respawn, group targeting, berserk, combos, the merman song, the
 * cannon conveyor-belt and elevator attacks, and time freezing. Each test builds a small world
 * through Host, steps it with EngineLoop.RunFrame or Host.RunUntil, then checks health, stamina,
 * flags and recorded event parameters. The Attack helper supplies a default hit whose masks match
 * the shield, stun and petrify settings used below. CannonBrigade prepares a one-hero brigade and
 * a cannon enemy shared by the line and column tests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    /// <summary>
    /// Each test relies on the brigade world being reset around it, so nothing built in one test,
    /// such as a skill list entry or a subscribed listener, leaks into the next.
    /// </summary>
    public class CombatTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of this class for every test and disposes it afterwards, so
        /// resetting here and in Dispose isolates each test's world.
        /// </summary>
        public CombatTests()
        {
            Host.ResetBrigadeWorld();
        }

        public void Dispose()
        {
            Host.ResetBrigadeWorld();
        }

        /// <summary>
        /// Builds a 10-style test hit whose defaults line up with the rest of the file: parry layer
        /// CUSTOM_BITMASK_1 matches the shield's parryMask, the stun mask is also CUSTOM_BITMASK_1,
        /// the impulse is 30 along x in VELOCITY mode, and the freeze mask is empty unless given.
        /// Passing CUSTOM_BITMASK_2 as parryLayer hits the hero's immunity, and passing
        /// CUSTOM_BITMASK_3 as freeze matches the petrify mask set in the first test.
        /// </summary>
        private static AttackInfo Attack(float damage, BitMask parryLayer = BitMask.CUSTOM_BITMASK_1, BitMask freeze = 0, bool immediateRespawn = false)
        {
            return new AttackInfo
            {
                Damage = damage,
                ParryLayer = parryLayer,
                Impulse = new Vector2(30.0f, 0.0f),
                Mode = DamageMode.VELOCITY,
                FreezeInfo = new FreezeInfo { freezeMask = freeze },
                StunInfo = new StunInfo { stunMask = BitMask.CUSTOM_BITMASK_1, stunDuration = 1.0f },
                ImmediateRespawn = immediateRespawn,
            };
        }

        [Fact]
        public void ReceiveAttackAppliesMasksDamageImpulseStunAndPetrify()
        {
            // Three characters; the brigade petrify mask is CUSTOM_BITMASK_3, so only an attack
            // whose freeze mask carries that bit is expected to petrify it.
            Brigade brigade = Host.BuildBrigade(3, b => b.brigadePetrifyMask = BitMask.CUSTOM_BITMASK_3);
            BrigadeStats stats = brigade.brigadeStatistics;
            Character hero = brigade.GetCharacterAt(0);
            Character shielded = brigade.GetCharacterAt(1);
            // The hero is immune to attacks on CUSTOM_BITMASK_2; the first attack below uses that
            // parry layer to trigger the immunity.
            hero.immuneAttackMask = BitMask.CUSTOM_BITMASK_2;
            // Counts the hero's parry events so the immune hit can be checked without touching
            // health.
            int parries = 0;
            ((EventWithParameters)hero.parryEvent).AddListener(p => parries++);
            // The second character gets one enabled shield that parries CUSTOM_BITMASK_1 attacks
            // and lets half the damage through.
            shielded.parryModule.enabled = true;
            shielded.parryModule.protectionModuleList = new[]
            {
                new ProtectionModule { moduleEnabled = true, parryMask = BitMask.CUSTOM_BITMASK_1, damageProtectionFactor = 0.5f, protectionModuleId = new ObjectId("Shield") },
            };
            // Records the PARRIED flag of each brigade damage event; the test expects the immune
            // parry below to add no entry, so the list ends up holding only the plain hit and the
            // shielded hit.
            List<bool> parried = new List<bool>();
            brigade.brigadeDamageEvent.damageEvent.AddListener(p => parried.Add(p.GetBoolParameter(DamageEvent.PARRIED)));

            // Parry layer CUSTOM_BITMASK_2 matches the hero's immunity: ReceiveAttack is expected
            // to return false, fire one parry event and leave health at 100.
            Assert.False(hero.ReceiveAttack(Attack(10.0f, BitMask.CUSTOM_BITMASK_2)));
            Assert.Equal(1, parries);
            Assert.Equal(100.0f, stats.CurrentHealth);

            // A default attack is taken in full: 100 - 10 = 90. Its stun mask stuns the brigade,
            // and its empty freeze mask leaves it unpetrified.
            Assert.True(hero.ReceiveAttack(Attack(10.0f)));
            Assert.Equal(90.0f, stats.CurrentHealth);
            Assert.True(brigade.IsStunned);
            Assert.False(brigade.IsPetrified);
            // The test expects the impulse to reach the rigidbody only after a frame, with the 30
            // impulse showing as a velocity of 10 along x and the cached attack velocity emptied.
            EngineLoop.RunFrame();
            Assert.Equal(new Vector2(10.0f, 0.0f), hero.RigidBody.velocity);
            Assert.Equal(Vector2.zero, hero.VelocityFromAttackCache);

            // Setting AttackCollider to the hero's collider gives the shielded character a source
            // for the hit; its CUSTOM_BITMASK_1 shield halves the damage, 10 * 0.5 = 5, so health
            // goes 90 to 85 and the event is recorded as parried.
            AttackInfo blocked = Attack(10.0f);
            blocked.AttackCollider = hero.GetComponent<Collider2D>();
            shielded.ReceiveAttack(blocked);
            Assert.Equal(85.0f, stats.CurrentHealth);
            Assert.Equal(new[] { false, true }, parried);

            // While invulnerable the hero takes neither damage nor petrify even though the freeze
            // bit matches the petrify mask; once cleared, the same hit costs 10 (85 to 75) and
            // petrifies the brigade.
            hero.IsInvulnerable = true;
            hero.ReceiveAttack(Attack(10.0f, freeze: BitMask.CUSTOM_BITMASK_3));
            Assert.False(brigade.IsPetrified);
            Assert.Equal(85.0f, stats.CurrentHealth);
            hero.IsInvulnerable = false;
            hero.ReceiveAttack(Attack(10.0f, freeze: BitMask.CUSTOM_BITMASK_3));
            Assert.True(brigade.IsPetrified);
            Assert.Equal(75.0f, stats.CurrentHealth);
        }

        [Fact]
        public void DeadBrigadeRespawnsAtTheActiveCheckpoint()
        {
            // Default-size brigade with a checkpoint placed at x = 20; the checkpoint id uses the
            // same text as the point's GameObject name.
            Brigade brigade = Host.BuildBrigade();
            GameObject point = new GameObject("Checkpoint1");
            point.transform.position = new Vector3(20.0f, 0.0f, 0.0f);
            point.AddComponent<RespawnPoint>();
            // Short respawn and black times keep the death sequence within a few frames of test
            // time.
            Host.Build<BrigadeRespawner>(r => { r.brigade = brigade; r.respawnTime = 0.1f; r.blackTime = 0.05f; });
            // Runs one frame so the point and the respawner start up before the checkpoint is
            // activated.
            EngineLoop.RunFrame();
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(new ObjectId("Checkpoint1"));
            List<RespawnType> ends = new List<RespawnType>();
            // Records the type of each finished respawn; the first entry tells which respawn path
            // ran.
            MainRespawnSystem.Instance.SubscribeToEndRespawn(ends.Add);

            // 500 damage exceeds the 100 health, so the brigade is dead right after the hit.
            brigade.GetCharacterAt(0).ReceiveAttack(Attack(500.0f));
            Assert.True(brigade.IsBrigadeDead());
            // After the respawn finishes, the test expects a DEATH respawn, health back to 100, no
            // character dead and the active formation at the checkpoint's x of 20 to one decimal
            // place.
            Assert.True(Host.RunUntil(() => ends.Count > 0));
            Assert.Equal(RespawnType.DEATH, ends[0]);
            Assert.False(brigade.IsBrigadeDead());
            Assert.Equal(100.0f, brigade.brigadeStatistics.CurrentHealth);
            Assert.All(brigade.CharacterList, c => Assert.False(c.IsDead));
            Assert.Equal(20.0f, brigade.GetFormationManager().GetActiveFormation().GetFormationPosition().x, 1);
        }

        [Fact]
        public void ImmediateRespawnAttackBringsTheBrigadeBackAtTheQuickRespawnPoint()
        {
            Brigade brigade = Host.BuildBrigade();
            GameObject point = new GameObject("Quick1");
            point.transform.position = new Vector3(-15.0f, 0.0f, 0.0f);
            // The point is flagged to act as a quick respawn and is activated through the quick
            // respawn system rather than the checkpoint system.
            point.AddComponent<RespawnPoint>().BehaveAsQuickRespawn = true;
            // Short wait and freeze times so the quick respawn completes within the RunUntil bound
            // below.
            Host.Build<BrigadeQuickRespawner>(r => { r.Brigade = brigade; r.WaitTime = 0.1f; r.BrigadeFreezeTime = 0.1f; });
            EngineLoop.RunFrame();
            MainRespawnSystem.Instance.QuickRespawnSystem.TryActivate(new ObjectId("Quick1"));
            List<RespawnType> ends = new List<RespawnType>();
            MainRespawnSystem.Instance.SubscribeToEndRespawn(ends.Add);

            // Only 10 damage, far from lethal; the immediateRespawn flag alone is expected to
            // start a QUICK respawn.
            brigade.GetCharacterAt(0).ReceiveAttack(Attack(10.0f, immediateRespawn: true));
            // Waits for both the end event and damage being enabled again, so the brigade is fully
            // back before its position and visibility are read.
            Assert.True(Host.RunUntil(() => ends.Count > 0 && brigade.DamageEnabled, 400));
            Assert.Equal(RespawnType.QUICK, ends[0]);
            // The formation is expected back at the quick point's x of -15 to one decimal place.
            Assert.Equal(-15.0f, brigade.GetFormationManager().GetActiveFormation().GetFormationPosition().x, 1);
            Assert.True(brigade.IsBrigadeVisible());
        }

        [Fact]
        public void ImmediateRespawnAttackWithNoQuickRespawnPointShowsTheBrigadeAgainWhereItIs()
        {
            // Same setup as the previous test but with no quick respawn point built or activated.
            Brigade brigade = Host.BuildBrigade();
            Host.Build<BrigadeQuickRespawner>(r => { r.Brigade = brigade; r.WaitTime = 0.1f; r.BrigadeFreezeTime = 0.1f; });
            EngineLoop.RunFrame();
            List<RespawnType> ends = new List<RespawnType>();
            MainRespawnSystem.Instance.SubscribeToEndRespawn(ends.Add);

            // With nowhere to move to, the test expects a QUICK respawn that simply shows the
            // brigade again in place.
            brigade.GetCharacterAt(0).ReceiveAttack(Attack(10.0f, immediateRespawn: true));
            Assert.True(Host.RunUntil(() => ends.Count > 0 && brigade.DamageEnabled, 400));
            Assert.Equal(RespawnType.QUICK, ends[0]);
            Assert.True(brigade.IsBrigadeVisible());
        }
    
        [Fact]
        public void StandardAttackHitsTheEnemiesOfTheAttackersGroupAndEnemyAttacksHitTheBrigade()
        {
            Brigade brigade = Host.BuildBrigade();
            Character hero = brigade.GetCharacterAt(0);
            // The enemy stands at the hero's position, so the hero's standard attack reaches it.
            Character enemy = Host.BuildCharacter("Goblin", CharacterGroup.OTHER, hero.transform.position);
            // Built in the BRIGADE group and switched to OTHER only after its listener is
            // attached, to check that a group change also turns it into a target.
            Character turned = Host.BuildCharacter("Turned", CharacterGroup.BRIGADE, hero.transform.position);
            List<float> enemyDamage = new List<float>();
            List<float> turnedDamage = new List<float>();
            enemy.damageReceivedEvent.damageEvent.AddListener(p => enemyDamage.Add(p.GetFloatParameter(DamageEvent.DAMAGE_PARAM)));
            turned.damageReceivedEvent.damageEvent.AddListener(p => turnedDamage.Add(p.GetFloatParameter(DamageEvent.DAMAGE_PARAM)));
            // The test expects this switch to move the character onto Host.EnemyLayer.
            turned.SetCharacterGroup(CharacterGroup.OTHER);
            // One frame so the new characters and the group change take effect before the attack.
            EngineLoop.RunFrame();

            IFormation formation = brigade.GetFormationManager().GetActiveFormation();
            // Update with true starts the standard attack through the active formation;
            // HitOpponent then delivers the hit to every target in reach.
            new StandardAttack().Update(true, formation);
            Assert.True(hero.attackManager.IsPerformingAttack());
            hero.attackManager.HitOpponent();
            // Both the enemy and the switched character are expected to take 5 damage each from
            // the same hit.
            Assert.Equal(new[] { 5.0f }, enemyDamage);
            Assert.Equal(Host.EnemyLayer, turned.gameObject.layer);
            Assert.Equal(new[] { 5.0f }, turnedDamage);

            // An enemy bite at the hero's position with a 2 by 2 box; its min and max damage are
            // both 4, and it can hit at most 3 targets.
            EnemyAttackBehaviour bite = Host.Build<EnemyAttackBehaviour>(b =>
            {
                b.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2.0f, 2.0f);
                b.transform.position = hero.transform.position;
                b.attackingChara = enemy;
                AttackTecnique tecnique = Host.Loaded(new AttackTecnique { tecniqueId = new ObjectId("Bite"), tecniqueCollider = b.GetComponent<BoxCollider2D>(), maxTargetAttack = 3 });
                Host.Set(tecnique.attackData, "m_damageMin", 4.0f);
                Host.Set(tecnique.attackData, "m_damageMax", 4.0f);
                b.attackList = new List<AttackTecnique> { tecnique };
            });
            // The object id parameter carries "Bite", matching the technique's tecniqueId, so
            // HitOpponent resolves that technique.
            EventParameters parameters = new EventParameters();
            parameters.objectIdParameterList.Add(new EventObjectIdParameter { value = new ObjectId("Bite") });
            bite.HitOpponent(parameters);
            // 100 - 88 = 12, which matches three hits of 4 under the bite's maxTargetAttack of 3.
            Assert.Equal(88.0f, brigade.brigadeStatistics.CurrentHealth);
        }
    
        [Fact]
        public void BerserkerActivationSpendsStaminaFlagsTheBrigadeAndItsHitsThenEnds()
        {
            Brigade brigade = Host.BuildBrigade();
            IFormation formation = brigade.GetFormationManager().GetActiveFormation();
            BersekerActivationLogic berserk = brigade.GetFormationManager().standardFormation.standardController.bersekerActivationLogic;
            // A 1.0 second berserk whose end warning starts 0.4 seconds before the end, so
            // IsBersekerEnding turns true before IsBerseker turns false.
            berserk.bersekerDuration = 1.0f;
            berserk.bersekerEndWarning = 0.4f;
            int started = 0;
            // Kept in a variable so the same delegate can be unsubscribed at the end of the test.
            ListenerMethod onStart = () => started++;
            berserk.SubscribeToBersekerEvent(onStart);
            Character hero = brigade.GetCharacterAt(0);
            Character enemy = Host.BuildCharacter("Goblin", CharacterGroup.OTHER, hero.transform.position);
            EngineLoop.RunFrame();

            // The berserk special is still locked here, so the request is expected to do nothing.
            berserk.Update(true);
            Assert.False(brigade.IsBerseker);
            SpecialManager.Instance.UnlockSpecialById(berserk.bersekerSpecialId);
            // After unlocking, the same request starts berserk: one start event, stamina left at
            // 20 and every character flagged.
            berserk.Update(true);
            Assert.True(brigade.IsBerseker);
            Assert.Equal(1, started);
            Assert.Equal(20.0f, brigade.brigadeStatistics.CurrentStamina);
            Assert.All(brigade.CharacterList, c => Assert.True(c.IsBerseker));

            // A standard attack during berserk is expected to mark the attack the enemy receives
            // as coming from berserk.
            new StandardAttack().Update(true, formation);
            hero.attackManager.HitOpponent();
            Assert.True(enemy.ReceivedAttackInfo.FromBerseker);

            // Waits first for the end warning and then for berserk to end, checking both phases
            // happen in that order and every character's flag is cleared.
            Assert.True(Host.RunUntil(() => brigade.IsBersekerEnding, 60));
            Assert.True(Host.RunUntil(() => !brigade.IsBerseker, 60));
            Assert.All(brigade.CharacterList, c => Assert.False(c.IsBerseker));
            berserk.UnsubscribeFromBersekerEvent(onStart);
        }
    
        [Fact]
        public void ComboAttackChainsWithinItsWindowAndTurnsCriticalAfterConsecutiveHits()
        {
            Brigade brigade = Host.BuildBrigade(1);
            Character hero = brigade.GetCharacterAt(0);
            ComboAttack combo = hero.attackManager.comboAttackModule;
            // Chains normalAttack1 to normalAttack2 to normalAttack3, each link open for 1.0
            // second, and turns the attack critical after 2 consecutive ones.
            combo.normalAttack1.nextTecniqueId = combo.normalAttack2.tecniqueId;
            combo.normalAttack1.activateNextWithinTime = 1.0f;
            combo.normalAttack2.nextTecniqueId = combo.normalAttack3.tecniqueId;
            combo.normalAttack2.activateNextWithinTime = 1.0f;
            combo.consecutiveAttackForCritical = 2;
            IFormation formation = brigade.GetFormationManager().GetActiveFormation();
            StandardAttack attack = new StandardAttack();

            attack.Update(true, formation);
            Assert.Same(combo.normalAttack1, combo.LastAttackTecnique);
            // A second press with no frame run in between is expected to keep normalAttack1 as the
            // last technique rather than chaining.
            attack.Update(true, formation);
            Assert.Same(combo.normalAttack1, combo.LastAttackTecnique);
            // 20 frames are expected to fall inside the 1.0 second window, so the next press
            // chains to normalAttack2.
            EngineLoop.RunFrames(20);
            attack.Update(true, formation);
            Assert.Same(combo.normalAttack2, combo.LastAttackTecnique);
            EngineLoop.RunFrames(20);
            // Another press inside the window is expected to give criticalAttack instead of
            // normalAttack3, since consecutiveAttackForCritical of 2 is reached.
            attack.Update(true, formation);
            Assert.Same(combo.criticalAttack, combo.LastAttackTecnique);
            // 100 frames are expected to pass the window, so the chain restarts at normalAttack1.
            EngineLoop.RunFrames(100);
            attack.Update(true, formation);
            Assert.Same(combo.normalAttack1, combo.LastAttackTecnique);
        }
    
        [Fact]
        public void MermanSongSpendsStaminaAndItsWaveStunsTheEnemiesAround()
        {
            Brigade brigade = null;
            brigade = Host.BuildBrigade(3, b =>
            {
                // The song logic is configured inside the build callback, before the brigade
                // finishes building.
                MermanSongLogic logic = b.GetComponent<FormationManager>().standardFormation.standardController.mermanSongLogic;
                // Adds an unlocked song skill owned by the second starting character, needing one
                // stamina dose.
                SpecialManager.Instance.skillList.Add(new Skill { specialId = logic.mermanSongSpecialId, charaId = b.startCharacterList[1].characterId, staminaDoseRequired = 1.0f, startLocked = false });
                // The wave only collides with objects on the enemy layer.
                logic.collisionLayerMask = 1 << Host.EnemyLayer;
                logic.scale = 1.0f;
                logic.stunInfo = new StunInfo { stunMask = BitMask.CUSTOM_BITMASK_1, stunDuration = 2.0f };
            });
            MermanSongLogic song = brigade.GetFormationManager().standardFormation.standardController.mermanSongLogic;
            Character merman = brigade.GetCharacterAt(1);
            // The enemy stands one unit to the right of the merman, within the wave's scale of 1.
            Character enemy = Host.BuildCharacter("Goblin", CharacterGroup.OTHER, merman.transform.position + Vector3.right);
            List<BitMask> stuns = new List<BitMask>();
            // The stun mask arrives as a float parameter, so it is cast to int and then to BitMask
            // for comparison.
            enemy.damageReceivedEvent.damageEvent.AddListener(p => stuns.Add((BitMask)(int)p.GetFloatParameter(DamageEvent.STUN_MASK)));
            EngineLoop.RunFrame();

            // One press spawns the wave at the merman's position and leaves stamina at 20.
            song.Update(true);
            ExplosionEffect wave = UnityEngine.Object.FindObjectOfType<ExplosionEffect>();
            Assert.NotNull(wave);
            Assert.Equal(merman.transform.position, wave.transform.position);
            Assert.Equal(20.0f, brigade.brigadeStatistics.CurrentStamina);
            IFormation formation = brigade.GetFormationManager().GetActiveFormation();
            // Walks the formation slots until it finds the merman, to read that slot's module
            // flag.
            int slot = 0;
            while (formation.GetCharacterInSlot(slot) != merman)
            {
                slot++;
            }
            Assert.True(formation.GetCharaFormationModuleInSlot(slot).IsStartMermanSong);

            // Sending "hit" makes the wave apply its stun; the enemy is expected to receive
            // CUSTOM_BITMASK_1 exactly once.
            wave.SendEvent("hit");
            Assert.Equal(new[] { BitMask.CUSTOM_BITMASK_1 }, stuns);
        }
    
        /// <summary>A brigade of one whose hero reaches the enemy in front of it, with an enemy carrying an elevator cannon.</summary>
        private static Brigade CannonBrigade(out Character hero, out Character enemy, out ElevatorCannonComponent cannon, params ObjectId[] unlocked)
        {
            // Each id passed in becomes an unlocked skill so the matching special can start.
            Brigade brigade = Host.BuildBrigade(1, b =>
            {
                foreach (ObjectId id in unlocked)
                {
                    SpecialManager.Instance.skillList.Add(new Skill { specialId = id, startLocked = false });
                }
            });
            hero = brigade.GetCharacterAt(0);
            // A 20 by 20 trigger box parented to the hero stands in for both the enemy detectors
            // and every technique's hit area.
            GameObject reachObject = new GameObject("Reach");
            reachObject.transform.SetParent(hero.transform, false);
            BoxCollider2D reach = reachObject.AddComponent<BoxCollider2D>();
            reach.isTrigger = true;
            reach.size = new Vector2(20.0f, 20.0f);
            AttackModuleManager manager = hero.attackManager;
            manager.tapisAttackModule.enemyDetector = manager.tapisAttackModule.FrontEnemyDetector = manager.elevatorAttackModule.enemyDetector = reach;
            // Min and max are set equal for damage (3), impulse (5) and angle (60), so every hit
            // from the five techniques reports the same fixed numbers; minDuration is 0.3 for
            // each.
            foreach (AttackTecnique t in new AttackTecnique[] { manager.tapisAttackModule.firstUppercutAttackTechnique, manager.tapisAttackModule.uppercutAttackTechnique, manager.tapisAttackModule.enemyBulletTechnique, manager.elevatorAttackModule.uppercutAttackTechnique, manager.elevatorAttackModule.enemyBulletTechnique })
            {
                t.tecniqueCollider = reach;
                t.minDuration = 0.3f;
                Host.Set(t.attackData, "m_damageMin", 3.0f);
                Host.Set(t.attackData, "m_damageMax", 3.0f);
                Host.Set(t.attackData, "m_impulseMin", 5.0f);
                Host.Set(t.attackData, "m_impulseMax", 5.0f);
                Host.Set(t.attackData, "m_angleMin", 60.0f);
                Host.Set(t.attackData, "m_angleMax", 60.0f);
            }
            ElevatorCannonComponent built = null;
            // The cannon enemy stands at the hero's position, inside the reach box.
            enemy = Host.BuildCharacter("Cannon", CharacterGroup.OTHER, hero.transform.position, c =>
            {
                built = c.gameObject.AddComponent<ElevatorCannonComponent>();
                built.chara = c;
                // A 10 second reset timer keeps the offender count from clearing during a test.
                built.resetOffendersCounterTimer = 10.0f;
            });
            cannon = built;
            // One frame so the built components start before the caller uses them.
            EngineLoop.RunFrame();
            return brigade;
        }

        [Fact]
        public void LineAttackUppercutsACannonEnemyWithTheConveyorBeltThenLaunchesItAsABullet()
        {
            // One hit is enough for the line attack to move on to the bullet step.
            LineAttack line = new LineAttack { NumRequiredHits = 1 };
            // Both the cannon and bomb specials are unlocked while building, then the bomb special
            // is locked again so only the bullet path stays open.
            Brigade brigade = CannonBrigade(out Character hero, out Character enemy, out ElevatorCannonComponent cannon, line.tapisCannonId, line.EnemyBombId);
            SpecialManager.Instance.LockSpecialById(line.EnemyBombId);
            ConveyorBeltAttack belt = hero.attackManager.tapisAttackModule;
            IFormation formation = brigade.GetFormationManager().GetActiveFormation();
            line.SetupLineAttack();
            List<float> damage = new List<float>();
            enemy.damageReceivedEvent.damageEvent.AddListener(p => damage.Add(p.GetFloatParameter(DamageEvent.DAMAGE_PARAM)));

            // The first call is expected to pick the first uppercut; its hit deals 3, counts one
            // offender and pushes the enemy back along negative x and upward.
            line.Update(false, true, formation);
            Assert.Same(belt.firstUppercutAttackTechnique, belt.LastAttackTecnique);
            hero.attackManager.HitOpponent();
            Assert.Equal(new[] { 3.0f }, damage);
            Assert.Equal(1, cannon.GetOffendersCount());
            Assert.True(enemy.ReceivedAttackInfo.Impulse.x < 0.0f && enemy.ReceivedAttackInfo.Impulse.y > 0.0f);

            // 20 frames later the next call is expected to switch to the enemy bullet technique,
            // typed ENEMY_BULLET.
            EngineLoop.RunFrames(20);
            line.Update(false, true, formation);
            Assert.Same(belt.enemyBulletTechnique, belt.LastAttackTecnique);
            Assert.Equal(AttackType.ENEMY_BULLET, belt.enemyBulletTechnique.attackType);
            // The bullet hit deals another 3, starts the cannon special, clears the offender count
            // and disables damage on the enemy.
            hero.attackManager.HitOpponent();
            Assert.Equal(new[] { 3.0f, 3.0f }, damage);
            Assert.True(cannon.IsSpecialStarted());
            Assert.Equal(0, cannon.GetOffendersCount());
            Assert.False(enemy.DamageEnabled);
        }

        [Fact]
        public void ColumnAttackUppercutsWithTheElevatorCannonOncePerHeroThenFiresTheBomb()
        {
            ColumnAttack column = new ColumnAttack();
            Brigade brigade = CannonBrigade(out Character hero, out Character enemy, out ElevatorCannonComponent cannon, column.tapisCannonId, column.EnemyBombId);
            ElevatorCannonAttack elevator = hero.attackManager.elevatorAttackModule;
            IFormation formation = brigade.GetFormationManager().GetActiveFormation();
            column.SetupColumnAttack();
            List<float> damage = new List<float>();
            enemy.damageReceivedEvent.damageEvent.AddListener(p => damage.Add(p.GetFloatParameter(DamageEvent.DAMAGE_PARAM)));

            // With 5 required hits, two calls stay on the uppercut; each deals 3, but the offender
            // count stays at 1 because both hits come from the same hero.
            column.NumRequiredHits = 5;
            column.Update(false, true, formation);
            Assert.Same(elevator.uppercutAttackTechnique, elevator.LastAttackTecnique);
            hero.attackManager.HitOpponent();
            EngineLoop.RunFrames(20);
            column.Update(false, true, formation);
            hero.attackManager.HitOpponent();
            Assert.Equal(new[] { 3.0f, 3.0f }, damage);
            Assert.Equal(1, cannon.GetOffendersCount());

            EngineLoop.RunFrames(20);
            // Dropping the requirement to 1 makes the next call choose the bomb technique, typed
            // ENEMY_BOMB_BELT.
            column.NumRequiredHits = 1;
            column.Update(false, true, formation);
            Assert.Same(elevator.enemyBulletTechnique, elevator.LastAttackTecnique);
            Assert.Equal(AttackType.ENEMY_BOMB_BELT, elevator.enemyBulletTechnique.attackType);
            // The bomb hit starts the cannon special and disables damage on the enemy.
            hero.attackManager.HitOpponent();
            Assert.True(cannon.IsSpecialStarted());
            Assert.False(enemy.DamageEnabled);
        }

        [Fact]
        public void TimeFreezingFiresItsBulletOnEachPressAndTheBulletsExplosionFreezesTheEnemy()
        {
            // The prefab is kept inactive so it is not live in the scene, and FindObjectOfType,
            // which skips inactive objects by default, finds only fired bullets.
            GameObject prefab = new GameObject("TimeBullet");
            prefab.SetActive(false);
            Rigidbody2D body = prefab.AddComponent<Rigidbody2D>();
            // Zero gravity keeps the bullet on a straight line toward the enemy.
            body.gravityScale = 0.0f;
            BoxCollider2D box = prefab.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.2f, 0.2f);
            Animator animator = prefab.AddComponent<Animator>();
            Storybook.BulletSystem.StraightWithExplosionBullet bullet = prefab.AddComponent<Storybook.BulletSystem.StraightWithExplosionBullet>();
            bullet.BodyComponent = body;
            bullet.ColliderComponent = box;
            bullet.AnimatorComponent = animator;
            bullet.gameEventObserver = new GameEventObserver();
            // The bullet's freeze mask CUSTOM_BITMASK_2 matches the enemy's FreezeMask set below,
            // so the explosion freezes it.
            bullet.bulletAttack = Host.Loaded(new AttackTecnique { maxTargetAttack = 4, freezeInfo = new FreezeInfo { freezeMask = BitMask.CUSTOM_BITMASK_2, freezeDuration = 2.0f } });
            // Explosion hits only objects on the enemy layer.
            bullet.collisionLayerMask = 1 << Host.EnemyLayer;
            bullet.explosionId = new ObjectId("Merman song effect ID", ObjectId.Usage.Animator);
            Brigade brigade = Host.BuildBrigade(3, b =>
            {
                TimeFreezingLogic logic = b.GetComponent<FormationManager>().standardFormation.standardController.timeFreezingLogic;
                SpecialManager.Instance.skillList.Add(new Skill { specialId = logic.freezeSpecialId, charaId = b.startCharacterList[1].characterId, staminaDoseRequired = 1.0f, startLocked = false });
                logic.bulletId = new ObjectId("TimeBullet", ObjectId.Usage.Animator);
                // Fires from two units above the freezer; the enemy is placed at that same height.
                logic.firingPositionOffset = new Vector3(0.0f, 2.0f, 0.0f);
                logic.fireParameters = new Storybook.BulletSystem.FireParams.StraightBulletExplosionParams { speed = 10.0f, maxDistance = 20.0f, explosionScale = 1.0f };
            });
            Host.Bullets(2, prefab);
            TimeFreezingLogic freezing = brigade.GetFormationManager().standardFormation.standardController.timeFreezingLogic;
            Character freezer = brigade.GetCharacterAt(1);
            // Placed 3 units ahead and 2 up, so the bullet fired from the (0, 2) offset flies
            // straight into it along x.
            Character enemy = Host.BuildCharacter("Goblin", CharacterGroup.OTHER, freezer.transform.position + new Vector3(3.0f, 2.0f, 0.0f), c => c.FreezeMask = BitMask.CUSTOM_BITMASK_2);
            // Zero gravity keeps the enemy at the bullet's height until the hit.
            enemy.RigidBody.gravityScale = 0.0f;
            List<BitMask> freezes = new List<BitMask>();
            enemy.damageReceivedEvent.damageEvent.AddListener(p => freezes.Add((BitMask)(int)p.GetFloatParameter(DamageEvent.FREEZE_MASK)));
            EngineLoop.RunFrame();

            // Two presses with no release fire one bullet and spend stamina once, leaving 20.
            freezing.Update(true);
            freezing.Update(true);
            Storybook.BulletSystem.StraightWithExplosionBullet fired = UnityEngine.Object.FindObjectOfType<Storybook.BulletSystem.StraightWithExplosionBullet>();
            Assert.Equal(20.0f, brigade.brigadeStatistics.CurrentStamina);
            Assert.Equal(freezer.transform.position + new Vector3(0.0f, 2.0f, 0.0f), fired.transform.position);
            Assert.True(fired.BodyComponent.velocity.x > 0.0f);
            // Releasing and pressing again fires a second bullet, spending another dose: 20 to 10.
            freezing.Update(false);
            freezing.Update(true);
            Assert.Equal(10.0f, brigade.brigadeStatistics.CurrentStamina);

            Collider2D enemyBox = enemy.GetComponent<Collider2D>();
            // Waits until the first bullet's box overlaps the enemy's, then raises the trigger
            // contact directly.
            Assert.True(Host.RunUntil(() => fired.ColliderComponent.bounds.Intersects(enemyBox.bounds), 60));
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, fired.ColliderComponent, enemyBox);
            ExplosionEffect explosion = UnityEngine.Object.FindObjectOfType<ExplosionEffect>();
            // The explosion is expected within 0.5 of the enemy's x.
            Assert.Equal(enemy.transform.position.x, explosion.transform.position.x, 0.5);
            // Sending "hit" applies the explosion's freeze; the enemy receives CUSTOM_BITMASK_2
            // exactly once.
            explosion.SendEvent("hit");
            Assert.Equal(new[] { BitMask.CUSTOM_BITMASK_2 }, freezes);
        }
}
}
