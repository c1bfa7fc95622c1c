/*
 * Checks the special system on a three-character brigade built by BrigadeWithSpecials, which
 * registers one skill, one super, one stat modifier and one bonus skill with the SpecialManager
 * singleton. One test unlocks and uses them, buys through the MarketSystem, and then respawns at a
 * checkpoint to see the unlocks and stat changes undone. The other drives a SpecialArea's trigger
 * with the formation reference collider and checks when the area registers with the manager. The
 * constructor and Dispose reset the brigade world around each test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class SpecialsTests : IDisposable
    {
        public SpecialsTests()
        {
            Host.ResetBrigadeWorld();
        }

        public void Dispose()
        {
            Host.ResetBrigadeWorld();
        }

        /// <summary>
        /// Ids shared between the registration in BrigadeWithSpecials and the lookups in the tests.
        /// </summary>
        private static readonly ObjectId Dash = new ObjectId("Dash");
        private static readonly ObjectId Nova = new ObjectId("Nova");
        private static readonly ObjectId Vigour = new ObjectId("Vigour");
        private static readonly ObjectId Lore = new ObjectId("Lore");

        private static Brigade BrigadeWithSpecials()
        {
            return Host.BuildBrigade(3, b =>
            {
                SpecialManager sm = SpecialManager.Instance;
                // Costs: Dash needs 2 stamina doses per use and Nova 3 power doses. Vigour unlocks
                // for 15 memory and adds 20 max health, and Lore unlocks for 10 memory.
                sm.skillList.Add(new Skill { specialId = Dash, staminaDoseRequired = 2.0f });
                sm.superList.Add(new Super { specialId = Nova, powerDoseRequired = 3.0f });
                sm.statModifierList.Add(new StatModifier { specialId = Vigour, modifierType = StatModifier.ModifierType.MAX_HEALTH, modifierValue = 20.0f, memoryRequiredToUnlock = 15.0f });
                sm.bonusSkillList.Add(new BonusSkill { specialId = Lore, memoryRequiredToUnlock = 10.0f });
            });
        }

        [Fact]
        public void SpecialsUnlockSpendTheirResourcesAndRollBackOnARespawn()
        {
            Brigade brigade = BrigadeWithSpecials();
            BrigadeStats stats = brigade.brigadeStatistics;
            SpecialManager sm = SpecialManager.Instance;
            MarketSystem market = Host.Build<MarketSystem>();
            UnlockBrigadeSpecial unlockDash = Host.Build<UnlockBrigadeSpecial>(u => u.specialId = Dash);
            List<ObjectId> unlocked = new List<ObjectId>();
            SpecialManager.OnSpecialUnlockedEvent onUnlocked = unlocked.Add;
            sm.SubscribeToSpecialUnlockedEvent(onUnlocked);
            // The checkpoint is activated before any unlock, so the respawn at the end returns to
            // that locked state.
            new GameObject("Checkpoint1").AddComponent<RespawnPoint>();
            EngineLoop.RunFrame();
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(new ObjectId("Checkpoint1"));

            ISpecial dash = sm.GetSpecialById(Dash);
            // A locked special refuses use.
            Assert.False(dash.TryUse());
            unlockDash.ExecuteAction();
            Assert.True(dash.TryUse());
            Assert.Equal(10.0f, stats.CurrentStamina);
            // The second use is refused, and the brigade records the stamina it needed in
            // LastSkillStaminaRequired.
            Assert.False(dash.TryUse());
            Assert.Equal(20.0f, brigade.LastSkillStaminaRequired);

            sm.UnlockSpecialById(Nova);
            Assert.True(sm.GetSpecialById(Nova).TryUse());
            Assert.Equal(20.0f, stats.CurrentPower);

            // With 20 memory, Vigour costs 15 and leaves 5, which is short of Lore's 10.
            brigade.CollectMemory(20.0f);
            Assert.Equal(MarketSystem.BuyActionResult.PURCHASED, market.BuySpecial(Vigour));
            Assert.Equal(MarketSystem.BuyActionResult.ALREDY_PURCHASED, market.BuySpecial(Vigour));
            Assert.Equal(MarketSystem.BuyActionResult.NO_ENOUGH_RESOURCES, market.BuySpecial(Lore));
            Assert.Equal(MarketSystem.BuyActionResult.ITEM_NOT_FOUND, market.BuySpecial(new ObjectId("Nothing")));
            Assert.Equal(5.0f, stats.CurrentMemory);
            // Vigour's +20 on a max health of 100 gives 120; after the respawn it is back to 100.
            Assert.Equal(120.0f, stats.MaxHealth);
            // Unlock order: Dash through the action, Nova by id, then Vigour by purchase.
            Assert.Equal(new[] { Dash, Nova, Vigour }, unlocked);
            sm.UnsubscribeFromSpecialUnlockedEvent(onUnlocked);

            // A death respawn restores the checkpoint state: specials unlocked after it are locked
            // again and their stat changes reverted.
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            Assert.False(sm.GetSpecialById(Dash).IsUnlocked());
            Assert.False(sm.GetSpecialById(Vigour).IsUnlocked());
            Assert.Equal(100.0f, stats.MaxHealth);
        }

        [Fact]
        public void SpecialAreaRegistersWithTheManagerWhileTheBrigadeIsInside()
        {
            Brigade brigade = BrigadeWithSpecials();
            StandardController controller = brigade.GetFormationManager().standardFormation.standardController;
            // The area uses the id of the standard controller's magic skill, which starts locked.
            ObjectId magic = controller.magicActivationLogic.skillGameSpecialId;
            int entered = 0;
            SpecialArea area = Host.Build<SpecialArea>(a =>
            {
                a.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
                a.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                a.areaSpecialId = magic;
                a.onAreaTriggerEnter = new UnityEngine.Events.UnityEvent();
                a.onAreaTriggerEnter.AddListener(() => entered++);
                a.onAreaTriggerExit = new UnityEngine.Events.UnityEvent();
            });
            EngineLoop.RunFrame();
            Collider2D reference = brigade.GetFormationManager().GetFormationReference().GetComponent<Collider2D>();

            // While the special is locked, entering fires the area's enter event, but the area is
            // not added to the manager's set.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area.GetComponent<Collider2D>(), reference);
            Assert.Empty(SpecialManager.Instance.GetSpecialAreaSet(magic));
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, area.GetComponent<Collider2D>(), reference);

            // Once unlocked, the same enter registers the area and marks it triggered and usable;
            // exiting removes it again.
            SpecialManager.Instance.UnlockSpecialById(magic);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area.GetComponent<Collider2D>(), reference);
            Assert.Contains(area, SpecialManager.Instance.GetSpecialAreaSet(magic));
            Assert.True(area.IsSpecialAreaTriggered);
            Assert.True(area.CanBeUsed());
            // entered is 2 because the enter event fired on both entries, locked or not.
            Assert.Equal(2, entered);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, area.GetComponent<Collider2D>(), reference);
            Assert.Empty(SpecialManager.Instance.GetSpecialAreaSet(magic));
        }
    }
}
