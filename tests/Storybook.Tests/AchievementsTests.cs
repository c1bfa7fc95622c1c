/*
 * These tests check that achievements unlock correctly. Each test builds a fresh world through
 * Host and sets up an AchievementSystem with counter, id-condition and value-compare achievements.
 * It then reports progress, either directly or through notifier components, events and frames.
 * Finally it checks the achievement's Locked flag, the matching Steam achievement state and, where
 * subscribed, the order of unlock events. The save test saves slot 0, resets the world, rebuilds
 * the same systems with the same savable ids and loads the slot back. SaveSystem and GameState are
 * always built before AchievementSystem, and a frame runs before any progress is reported.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Steam = Facepunch.Steamworks;

namespace Storybook.Tests
{
    public class AchievementsTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own Steam client. Achievements are registered on it by name
        /// with Add, so their State can be read back by the same name after unlocking.
        /// </summary>
        private readonly Steam.Client m_steam = new Steam.Client(480);

        public AchievementsTests()
        {
            // Clears anything an earlier test left in the world before this test builds its
            // systems.
            Host.ResetWorld();
        }

        public void Dispose()
        {
            // The world is reset after the test as well as before, so a failing test leaves
            // nothing behind. The Steam client owned by this instance is released last.
            Host.ResetWorld();
            m_steam.Dispose();
        }

        [Fact]
        public void NotifiersBuiltByTheComponentUnlockCounterAndIdAchievementsOnSteam()
        {
            Host.Build<SaveSystem>();
            Host.Build<GameState>();
            // The Steam names match the names passed to Host.Id below, so each game achievement
            // can be found on Steam by that name.
            foreach (string id in new[] { "Smash", "Slayer", "Fast" }) { m_steam.Achievements.Add(id); }
            // This is a counter of two. The first crate event leaves it locked and the second
            // unlocks it.
            ItemCounterAchievement smash = new ItemCounterAchievement { gameId = Host.Id("Smash"), platformId = 1, itemCount = 2 };
            // There is one condition group holding one id. A death caused by the Sword technique
            // completes the group, and with conditionGroupCount 1 that single group unlocks the
            // achievement.
            ItemCounterWithIdConditionsAchievement slayer = new ItemCounterWithIdConditionsAchievement
            {
                gameId = Host.Id("Slayer"), platformId = 2, conditionGroupCount = 1,
                conditionGroupList = new List<ItemCounterWithIdConditionsAchievement.ConditionGroup>
                {
                    new ItemCounterWithIdConditionsAchievement.ConditionGroup { groupId = Host.Id("Blades"), conditionIdList = new List<ObjectId> { Host.Id("Sword") }, conditionIdCount = 1 },
                },
            };
            AchievementSystem achievements = Host.Build<AchievementSystem>(a =>
            {
                a.counterAchievementList = new List<ItemCounterAchievement> { smash };
                a.counterWithIdConditionsAchievementList = new List<ItemCounterWithIdConditionsAchievement> { slayer };
                // No notifier reports to Fast, so its Steam state must still be false at the end.
                a.valueCompareAchievementList = new List<ValueCompareAchievement> { new ValueCompareAchievement { gameId = Host.Id("Fast"), platformId = 3, value = 10.0f } };
            });
            List<int> unlocked = new List<int>();
            // Collects the platformId of each unlocked achievement in unlock order. The final
            // assert expects 1 then 2, the ids given to smash and slayer.
            achievements.SubscribeToAchievementUnlockEvent(unlocked.Add);
            GameObject boss = new GameObject("Boss");
            // The object stays inactive while its components and the notifier entry list are
            // attached. It is then activated, so the components start with their fields already
            // set.
            boss.SetActive(false);
            Character character = boss.AddComponent<Character>();
            SendEventWithParametersProxy crate = boss.AddComponent<SendEventWithParametersProxy>();
            // The SendEvent entry ties Smash to the proxy's event. The DeathCharacter entry ties
            // Slayer to the character's death.
            boss.AddComponent<AchievementNotifierComponent>().achievementEntryList = new List<AchievementNotifierComponent.AchievementEntry>
            {
                new AchievementNotifierComponent.AchievementEntry { type = AchievementNotifierComponent.NotifierType.SendEvent, achievementId = Host.Id("Smash") },
                new AchievementNotifierComponent.AchievementEntry { type = AchievementNotifierComponent.NotifierType.DeathCharacter, achievementId = Host.Id("Slayer") },
            };
            boss.SetActive(true);
            // Runs one frame so the components' startup runs before any event is sent.
            EngineLoop.RunFrame();

            crate.Invoke();
            Assert.True(smash.Locked);
            crate.Invoke();
            Assert.False(smash.Locked);
            Assert.True(m_steam.Achievements.Find("Smash").State);

            // The attack technique id is set before SetDead so the death reports Sword, the id the
            // Slayer group is waiting for.
            character.ReceivedAttackInfo.AttackTecnhiqueUID = Host.Id("Sword").Id;
            character.SetDead(DeathType.NORMAL);
            Assert.False(slayer.Locked);
            Assert.True(m_steam.Achievements.Find("Slayer").State);
            Assert.False(m_steam.Achievements.Find("Fast").State);
            Assert.Equal(new[] { 1, 2 }, unlocked);
        }

        [Fact]
        public void AGroupMatchedAgainAfterItIsCompleteDoesNotCountAsAnotherGroup()
        {
            Host.Build<SaveSystem>();
            Host.Build<GameState>();
            m_steam.Achievements.Add("Armoury");
            // Two groups are required. Sword is sent twice to show that matching an already
            // complete group does not count as the second group; only Axe completes it.
            ItemCounterWithIdConditionsAchievement armoury = new ItemCounterWithIdConditionsAchievement
            {
                gameId = Host.Id("Armoury"), platformId = 5, conditionGroupCount = 2,
                conditionGroupList = new List<ItemCounterWithIdConditionsAchievement.ConditionGroup>
                {
                    new ItemCounterWithIdConditionsAchievement.ConditionGroup { groupId = Host.Id("Blades"), conditionIdList = new List<ObjectId> { Host.Id("Sword") }, conditionIdCount = 1 },
                    new ItemCounterWithIdConditionsAchievement.ConditionGroup { groupId = Host.Id("Axes"), conditionIdList = new List<ObjectId> { Host.Id("Axe") }, conditionIdCount = 1 },
                },
            };
            Host.Build<AchievementSystem>(a =>
            {
                a.counterAchievementList = new List<ItemCounterAchievement>();
                a.counterWithIdConditionsAchievementList = new List<ItemCounterWithIdConditionsAchievement> { armoury };
                a.valueCompareAchievementList = new List<ValueCompareAchievement>();
            });
            EngineLoop.RunFrame();

            armoury.NotifyProgression(Host.Id("Sword").Id);
            armoury.NotifyProgression(Host.Id("Sword").Id);
            // After two Sword notifications only the Blades group is complete, so one of two
            // groups is done and the achievement stays locked.
            Assert.True(armoury.Locked);
            armoury.NotifyProgression(Host.Id("Axe").Id);
            Assert.False(armoury.Locked);
            Assert.True(m_steam.Achievements.Find("Armoury").State);
        }

        [Fact]
        public void AchievementHintUnlockerGivesTheHintOfTheAchievementLevelReached()
        {
            Host.Build<SaveSystem>();
            Host.Build<GameState>();
            Host.Build<LastUpdateObserver>();
            // These two single-step counters act as the unlocker's first-level and second-level
            // conditions.
            ItemCounterAchievement first = new ItemCounterAchievement { gameId = Host.Id("First"), platformId = 1, itemCount = 1 };
            ItemCounterAchievement second = new ItemCounterAchievement { gameId = Host.Id("Second"), platformId = 2, itemCount = 1 };
            Host.Build<AchievementSystem>(a =>
            {
                a.counterAchievementList = new List<ItemCounterAchievement> { first, second };
                a.counterWithIdConditionsAchievementList = new List<ItemCounterWithIdConditionsAchievement>();
                a.valueCompareAchievementList = new List<ValueCompareAchievement>();
            });
            ObjectId library = Host.Id("libraryLevel");
            Type owner = typeof(HintSystem);
            // The hint system's private fields are filled through Host.Set and Host.ListOf from
            // nested type names and name/value pairs. The result is one level, libraryLevel, whose
            // AllDone condition gives hint.master and whose HalfDone condition gives hint.more.
            HintSystem hints = Host.Build<HintSystem>(h =>
            {
                Host.Set(h, "gameEventObserver", new GameEventObserver());
                Host.Set(h, "hintList", Host.ListOf(owner, "HintLevelData", new object[]
                {
                    "levelId", library,
                    "hintList", Host.ListOf(owner, "HintConditionData",
                        new object[] { "conditionId", Host.Id("AllDone"), "hintId", Host.Id("hint.master") },
                        new object[] { "conditionId", Host.Id("HalfDone"), "hintId", Host.Id("hint.more") }),
                }));
            });
            AchievementHintUnlocker unlocker = Host.Build<AchievementHintUnlocker>(u =>
            {
                Host.Set(u, "firstLevelConditionList", new List<ObjectId> { Host.Id("First") });
                Host.Set(u, "secondLevelConditionList", new List<ObjectId> { Host.Id("Second") });
                Host.Set(u, "verifiedConditionId", Host.Id("AllDone"));
                Host.Set(u, "notVerifiedConditionId", Host.Id("HalfDone"));
            });
            EngineLoop.RunFrame();

            // With neither counter unlocked, neither condition applies, so no hint is active for
            // the level.
            unlocker.Evaluate();
            EngineLoop.RunFrame();
            Assert.Null(hints.GetActiveHint(library));

            // Unlocking only First gives the not-verified condition, HalfDone, so hint.more
            // becomes active.
            first.NotifyProgression();
            unlocker.Evaluate();
            EngineLoop.RunFrame();
            Assert.Equal(Host.Id("hint.more"), hints.GetActiveHint(library));

            // With Second unlocked as well, the verified condition, AllDone, wins and the active
            // hint changes to hint.master.
            second.NotifyProgression();
            unlocker.Evaluate();
            EngineLoop.RunFrame();
            Assert.Equal(Host.Id("hint.master"), hints.GetActiveHint(library));
        }

        [Fact]
        public void GameTimeNotifierUnlocksTheValueCompareAchievementOnceThePlaySessionReachesIt()
        {
            Host.Build<SaveSystem>();
            // The game state is set, and the pause and time managers are built, before the
            // achievement system and the GameTime notifier.
            Host.Build<GameState>().SetGameState();
            Host.Build<GamePauseManager>();
            GameTimeManager time = Host.Build<GameTimeManager>();
            m_steam.Achievements.Add("Marathon");
            // The threshold is 0.2 of play-session time. The GameTime notifier is expected to
            // unlock the achievement once GetPlaySessionTime reaches it.
            ValueCompareAchievement marathon = new ValueCompareAchievement { gameId = Host.Id("Marathon"), platformId = 4, value = 0.2f };
            Host.Build<AchievementSystem>(a =>
            {
                a.counterAchievementList = new List<ItemCounterAchievement>();
                a.counterWithIdConditionsAchievementList = new List<ItemCounterWithIdConditionsAchievement>();
                a.valueCompareAchievementList = new List<ValueCompareAchievement> { marathon };
            });
            Host.Build<AchievementNotifierComponent>(c => c.achievementEntryList = new List<AchievementNotifierComponent.AchievementEntry>
            {
                new AchievementNotifierComponent.AchievementEntry { type = AchievementNotifierComponent.NotifierType.GameTime, achievementId = Host.Id("Marathon") },
            });

            // Runs up to 50 frames waiting for the unlock. The next asserts confirm that the
            // session time had reached 0.2 and that Steam recorded the unlock.
            Assert.True(Host.RunUntil(() => !marathon.Locked, 50));
            Assert.True(time.GetPlaySessionTime() >= 0.2f);
            Assert.True(m_steam.Achievements.Find("Marathon").State);
        }
            [Fact]
        public void CounterProgressIsSavedInTheSlotAndRestoredWhenTheSlotIsLoaded()
        {
            // Three savable ids are created once and reused after the reset, so the rebuilt
            // systems address the same saved entries.
            SavableUID infoUid = Host.NewUid(), optionsUid = Host.NewUid(), achievementsUid = Host.NewUid();
            Host.WithSaveFolder(() =>
            {
                SaveSystem saveSystem = Host.BootSaveSystem(infoUid, optionsUid, out _);
                ItemCounterAchievement smash = BootCounter(achievementsUid);
                // Two of three steps are done, so the counter is still locked when slot 0 is
                // saved.
                smash.NotifyProgression();
                smash.NotifyProgression();
                Assert.True(Host.SaveSlot0(saveSystem));

                // Wipes the world so the rebuilt counter starts from zero. Only the loaded slot
                // can bring the two steps back.
                Host.ResetWorld();
                saveSystem = Host.BootSaveSystem(infoUid, optionsUid, out _);
                smash = BootCounter(achievementsUid);
                // The load is requested in blocking mode, yet the test still waits until the save
                // system stops reporting busy before reading the counter.
                saveSystem.LoadSlot(Host.Slot0, new SaveGameMessage(), SaveSystem.OperationMode.BLOCKING);
                Assert.True(Host.RunUntilSaved(() => !saveSystem.IsSystemBusy()));
                // Still locked after the load, and one more step unlocks it. This shows the saved
                // count of 2 was restored (2 + 1 = 3); a fresh counter would need three steps.
                Assert.True(smash.Locked);
                smash.NotifyProgression();
                Assert.False(smash.Locked);
            });
        }

        /// <summary>An achievement system saving in the checkpoint section, with one counter of three.</summary>
        private static ItemCounterAchievement BootCounter(SavableUID uid)
        {
            ItemCounterAchievement smash = new ItemCounterAchievement { gameId = Host.Id("Smash"), platformId = 1, itemCount = 3 };
            Host.Build<AchievementSystem>(a =>
            {
                // Links the system to the given savable id, so calls before and after a reset read
                // and write the same saved entry.
                a.savableObject = Host.Savable(uid, "AchievementsSavable");
                a.counterAchievementList = new List<ItemCounterAchievement> { smash };
                a.counterWithIdConditionsAchievementList = new List<ItemCounterWithIdConditionsAchievement>();
                a.valueCompareAchievementList = new List<ValueCompareAchievement>();
            });
            // Runs one frame so the system starts before the caller reports progress.
            EngineLoop.RunFrame();
            return smash;
        }
    }
}
