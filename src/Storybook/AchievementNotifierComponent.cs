/*
 * Builds, at scene start, one notifier per configured entry whose achievement the
 * AchievementSystem knows and still marks as locked, and binds it to that achievement and to this
 * GameObject. The entry's NotifierType picks the concrete notifier class. Only GameTime notifiers
 * need per-frame work, so they are also kept in a list that Update drives. The component turns
 * itself off first and turns back on only if such a notifier was created, so Unity calls Update
 * only while there is something to tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class AchievementNotifierComponent : MonoBehaviour
    {
        public enum NotifierType
        {
            DeathCharacter,
            ThematicBook,
            SendEvent,
            SpecialManager,
            StunCharacter,
            FreezeCharacter,
            GameTime,
            MapInfo,
            LastChance,
            CollectMemory,
            SpecialUsage,
            DeathCharacterFromBerserker
        }

        [Serializable]
        public class AchievementEntry
        {
            public NotifierType type;
            public ObjectId achievementId;
        }

        /// <summary>
        /// Filled in the Inspector; each entry pairs a notifier kind with the id of the achievement
        /// it watches, and entries are processed once, in list order, in Start.
        /// </summary>
        public List<AchievementEntry> achievementEntryList;

        /// <summary>
        /// Holds only the notifiers that need Update calls; every other notifier is configured and
        /// then no longer referenced by this component.
        /// </summary>
        private List<IAchievementNotifier> m_updatableAchievementNotifierList = new List<IAchievementNotifier>();

        private void Start()
        {
            // Disabling stops Unity from calling Update; any GameTime entry further down
            // re-enables it, so with no such entry the component stays idle.
            enabled = false;

            foreach (var achievementEntry in achievementEntryList)
            {
                // Check achievement locked
                var achievement = AchievementSystem.Instance.GetAchievement(achievementEntry.achievementId);

                // Entries whose id the system does not resolve, or whose achievement is already
                // unlocked, create no notifier at all.
                if (achievement != null && achievement.Locked)
                {
                    IAchievementNotifier achievementNotifier = null;

                    switch (achievementEntry.type)
                    {
                        case NotifierType.DeathCharacter:
                            achievementNotifier = new DeathCharacterAchievementNotifier();
                            break;
                        case NotifierType.ThematicBook:
                            achievementNotifier = new ThematicBookAchievementNotifier();
                            break;
                        case NotifierType.SendEvent:
                            achievementNotifier = new SendEventAchievementNotifier();
                            break;
                        case NotifierType.SpecialManager:
                            achievementNotifier = new SpecialManagerAchievementNotifier();
                            break;
                        case NotifierType.StunCharacter:
                            achievementNotifier = new StunCharacterAchievementNotifier();
                            break;
                        case NotifierType.FreezeCharacter:
                            achievementNotifier = new FreezeCharacterAchievementNotifier();
                            break;
                        // GameTime is the one kind registered for per-frame updates, e.g. two
                        // GameTime entries add two notifiers to the list and both are ticked every
                        // frame.
                        case NotifierType.GameTime:
                            achievementNotifier = new GameTimeAchievementNotifier();
                            m_updatableAchievementNotifierList.Add(achievementNotifier);
                            enabled = true;
                            break;
                        case NotifierType.MapInfo:
                            achievementNotifier = new MapInfoAchievementNotifier();
                            break;
                        case NotifierType.LastChance:
                            achievementNotifier = new LastChanceAchievementNotifier();
                            break;
                        case NotifierType.CollectMemory:
                            achievementNotifier = new CollectMemoryAchievementNotifier();
                            break;
                        case NotifierType.SpecialUsage:
                            achievementNotifier = new SpecialUsageAchievementNotifier();
                            break;
                        case NotifierType.DeathCharacterFromBerserker:
                            achievementNotifier = new DeathCharacterFromBerserkerAchievementNotifier();
                            break;
                    }

                    // Configuring happens after the optional list registration, so a GameTime
                    // notifier is in the list and configured before the first Update of this
                    // component.
                    achievementNotifier.Configure(achievement, gameObject);
                }
            }
        }

        private void Update()
        {
            // Iterates the list built in Start, in insertion order; the list is never changed
            // afterwards.
            foreach (var achievementNotifier in m_updatableAchievementNotifierList)
            {
                achievementNotifier.Update();
            }
        }

    }
}
