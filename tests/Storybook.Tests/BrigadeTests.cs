/*
 * Checks a Brigade built by Host.BuildBrigade. The tests cover adding and removing characters,
 * healing and damage, stamina recovery, memory collection and the HUD widgets that show them. They
 * also cover the one-time last chance on lethal damage and a checkpoint respawn, with the brigade
 * world reset in the constructor and in Dispose.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Storybook.Tests
{
    public class BrigadeTests : IDisposable
    {
        public BrigadeTests()
        {
            Host.ResetBrigadeWorld();
        }

        public void Dispose()
        {
            Host.ResetBrigadeWorld();
        }

        /// <summary>
        /// Builds a MultiScrollbarUI around one new Scrollbar and no blinkers, set by private field
        /// name; the test reads that scrollbar's size to see the health fill.
        /// </summary>
        private static MultiScrollbarUI Bar(string name)
        {
            Scrollbar scrollbar = new GameObject(name + "Scrollbar").AddComponent<Scrollbar>();
            return Host.Build<MultiScrollbarUI>(b =>
            {
                Host.Set(b, "m_scrollbars", new List<Scrollbar> { scrollbar });
                Host.Set(b, "m_blinkers", new List<GameObject>());
            }, name);
        }

        /// <summary>
        /// Gives an attack of the given damage in VELOCITY mode, used for each hit in these tests.
        /// </summary>
        internal static AttackInfo Hit(float damage)
        {
            return new AttackInfo { Damage = damage, Mode = DamageMode.VELOCITY };
        }

        [Fact]
        public void BrigadeAddsAndRemovesCharactersAndItsStatsShowOnTheHud()
        {
            Brigade brigade = Host.BuildBrigade();
            BrigadeStats stats = brigade.brigadeStatistics;
            BarGauge gauge = Host.Build<BarGauge>(g => g.enabled = false);
            Host.Build<GaugeStats>(g => { g.barGauge = gauge; g.gaugeMode = GaugeStats.GaugeStatsMode.STAMINA; });
            MultiScrollbarUI health = Bar("Health");
            TextMeshProUGUI memoryText = new GameObject("Memory").AddComponent<TextMeshProUGUI>();
            Host.Build<BrigadeStatusUI>(ui =>
            {
                Host.Set(ui, "m_brigadeId", new ObjectId("Brigade"));
                Host.Set(ui, "m_healthScrollBar", health);
                Host.Set(ui, "m_energyScrollBar", Bar("Energy"));
                Host.Set(ui, "m_memoryText", memoryText);
            });
            List<float> memoryEvents = new List<float>();
            brigade.SubscribeToCollectMemoryEvent(memoryEvents.Add);

            // Index 3 lies outside the starting squad of 3, so adding it raises the count to 4,
            // activates its GameObject and puts it in the active formation; removal undoes all
            // three and clears BelongingBrigade.
            Character recruit = brigade.allCharacterList[3];
            brigade.AddCharacterById(recruit.characterId, true);
            Assert.Equal(4, brigade.GetCharacterCount());
            Assert.Same(brigade, recruit.BelongingBrigade);
            Assert.True(recruit.gameObject.activeSelf);
            Assert.Equal(4, brigade.GetFormationManager().GetActiveFormation().GetCharacterCount());
            brigade.RemoveCharacter(recruit, true);
            Assert.Equal(3, brigade.GetFormationManager().GetActiveFormation().GetCharacterCount());
            Assert.False(recruit.gameObject.activeSelf);
            Assert.Null(recruit.BelongingBrigade);

            // Healing 500 is capped: health reads 100 afterwards.
            brigade.Heal(500.0f);
            Assert.Equal(100.0f, stats.CurrentHealth);
            // A 40 hit on the first character drops brigade health to 60, so the health
            // scrollbar's size is 60 / 100 = 0.6.
            brigade.GetCharacterAt(0).ReceiveAttack(Hit(40.0f));
            // Stamina starts from 0 and reads 10 after 50 frames, and the stamina gauge's fill of
            // 1/3 at that point fits 10 / 30.
            stats.CurrentStamina = 0.0f;
            // The memory listener receives the running total, 7 and then 7 + 5 = 12, and the
            // memory text shows 12.
            brigade.CollectMemory(7.0f);
            brigade.CollectMemory(5.0f);
            EngineLoop.RunFrames(50);
            Assert.Equal(60.0f, stats.CurrentHealth);
            Assert.Equal(10.0f, stats.CurrentStamina, 3);
            Assert.Equal(new[] { 7.0f, 12.0f }, memoryEvents);
            Assert.Equal(0.6f, ((List<Scrollbar>)Host.Get(health, "m_scrollbars"))[0].size, 3);
            Assert.Equal("12", memoryText.text);
            Assert.Equal(1.0f / 3.0f, (float)Host.Get(gauge, "m_currentFillPercentage"), 2);
        }

        [Fact]
        public void LethalDamageUsesTheLastChanceOnceThenKillsTheBrigade()
        {
            Brigade brigade = Host.BuildBrigade();
            int lastChances = 0;
            int deaths = 0;
            brigade.SubscribeToLastChanceEvent(() => lastChances++);
            brigade.brigadeDeadEvent.AddListener(() => deaths++);
            Character hero = brigade.GetCharacterAt(0);
            // The special named by lastChanceSpecialId is unlocked before the lethal hit.
            SpecialManager.Instance.UnlockSpecialById(brigade.lastChanceSpecialId);

            // A 150 hit is lethal, but the first one uses the last chance: the brigade lives on
            // with health 30 and the event fires once.
            hero.ReceiveAttack(Hit(150.0f));
            Assert.False(brigade.IsBrigadeDead());
            Assert.True(brigade.LastChanceActive);
            Assert.Equal(30.0f, brigade.brigadeStatistics.CurrentHealth);
            Assert.Equal(1, lastChances);

            EngineLoop.RunFrame();
            // After a frame, a second 150 hit kills the brigade with no second last chance; the
            // dead event fires once and every character is dead.
            hero.ReceiveAttack(Hit(150.0f));
            Assert.True(brigade.IsBrigadeDead());
            Assert.Equal(1, lastChances);
            Assert.Equal(1, deaths);
            Assert.All(brigade.CharacterList, c => Assert.True(c.IsDead));
        }

        [Fact]
        public void CheckpointRespawnBeforeAnyActivationKeepsTheStartingSquadAndDropsLaterRecruits()
        {
            Brigade brigade = Host.BuildBrigade();
            Character recruit = brigade.allCharacterList[3];
            brigade.AddCharacterById(recruit.characterId, true);

            // No checkpoint has been activated, so a death respawn brings the squad back to 3 and
            // detaches the recruit added later.
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            Assert.Equal(3, brigade.GetCharacterCount());
            Assert.Null(recruit.BelongingBrigade);
        }
    }
}
