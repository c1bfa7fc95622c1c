/*
 * Singleton registry of every special. InitializeSpecial loads save data, then gives each
 * configured skill, super, stat modifier and bonus skill the brigade and manager, indexes it by id
 * and by character, sets its lock state from its start flag or the save, and creates an empty area
 * set when it needs one. Unlocks are saved and remembered until the next checkpoint activation,
 * and respawning at a checkpoint relocks them. Subscribers hear about unlocks and, through
 * SpecialUsageEvent, about uses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class SpecialManager : MonoBehaviour
    {
        public delegate void OnSpecialUnlockedEvent(ObjectId specialId);
        public delegate void OnSpecialUsageEvent(ObjectId specialId);

        [Serializable]
        public class SpecialManagerSaveData : SavableData
        {
            [SerializeField]
            private Dictionary<ObjectId, bool> m_unlockedSpecialDictionary = new Dictionary<ObjectId, bool>();

            public bool IsSpecialUnlocked(ObjectId specialId)
            {
                bool isUnlocked = m_unlockedSpecialDictionary.ContainsKey(specialId);
                return isUnlocked;
            }

            public void SetSpecialUnlocked(ObjectId specialId)
            {
                m_unlockedSpecialDictionary[specialId] = true;
            }

            public void SetSpecialLocked(ObjectId specialId)
            {
                m_unlockedSpecialDictionary.Remove(specialId);
            }
        }

        [Header("Savable data")]
        public SavableObject savableObject;
        public GameEventObserver gameEventObserver;

        [Header("Skills")]
        public List<Skill> skillList = new List<Skill>();
        [Header("Super Attacks")]
        public List<Super> superList = new List<Super>();
        [Header("Bonus Stats")]
        public List<StatModifier> statModifierList = new List<StatModifier>();
        [Header("Bonus Skill")]
        public List<BonusSkill> bonusSkillList = new List<BonusSkill>();

        /// <summary>
        /// Id to special; filled by InitializeSpecial, where a later entry with the same id
        /// replaces an earlier one.
        /// </summary>
        private Dictionary<ObjectId, ILockableSpecial> m_specialDictionary = new Dictionary<ObjectId, ILockableSpecial>();
        /// <summary>
        /// Character id to its specials, in fill order: skills, supers, stat modifiers, then bonus
        /// skills.
        /// </summary>
        private Dictionary<ObjectId, List<ILockableSpecial>> m_charaSpecialDictionary = new Dictionary<ObjectId, List<ILockableSpecial>>();
        /// <summary>
        /// Only specials that require an area get a key; SpecialArea instances add and remove
        /// themselves from its sets.
        /// </summary>
        private Dictionary<ObjectId, HashSet<SpecialArea>> m_specialAreaDictionary = new Dictionary<ObjectId, HashSet<SpecialArea>>();
        /// <summary>
        /// Ids unlocked since the last checkpoint activation, relocked on respawn.
        /// </summary>
        private List<ObjectId> m_unlockedSpecialIdFromLastCheckpoint = new List<ObjectId>();
        private SpecialManagerSaveData m_specialManagerSaveData = new SpecialManagerSaveData();

        private static SpecialManager s_specialManagerInstance = null;

        public static SpecialManager Instance
        {
            get { return s_specialManagerInstance; }
        }

        /// <summary>
        /// Exposes the private event's delegate so a special can raise it; null when nobody has
        /// subscribed.
        /// </summary>
        public OnSpecialUsageEvent SpecialUsageEvent
        {
            get { return m_onSpecialUsageEvent; }
        }

        private void Awake()
        {
            // A second manager destroys this component and throws, so its Awake stops before
            // subscribing to checkpoint events.
            if (s_specialManagerInstance != null && s_specialManagerInstance != this)
            {
                Destroy(this);
                throw new Exception("An instance of this singleton already exists.");
            }
            else
            {
                s_specialManagerInstance = this;
            }

            gameEventObserver.SetOnCheckpointRespawn(OnCheckpointRespawn);
            gameEventObserver.SetOnCheckpointActivated(OnCheckpointActivation);
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static field, so a destroyed duplicate
            // leaves it intact.
            if (s_specialManagerInstance == this)
            {
                s_specialManagerInstance = null;
            }
        }

        public void InitializeSpecial(Brigade brigade)
        {
            // The area dictionary is not cleared here; entries for specials that require an area
            // are replaced with empty sets during filling.
            m_specialDictionary.Clear();
            m_charaSpecialDictionary.Clear();

            var saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
            // Save data must be loaded before filling, since FillDictionaries reads it for each
            // special's lock state.
            m_specialManagerSaveData = savableObject.InitAndRetrieveSavableData(m_specialManagerSaveData, saveGameDataConfig.GetCheckpointSectionId(), null, null, SavableObject.SaveMode.SAVE_ALWAYS) as SpecialManagerSaveData;

            FillSkills(brigade);
            FillSuper(brigade);
            FillStatModifier(brigade);
            FillBonusSkill(brigade);
        }

        public ISpecial GetSpecialById(ObjectId specialId)
        {
            ILockableSpecial special = null;
            m_specialDictionary.TryGetValue(specialId, out special);
            return special;
        }

        public void UnlockSpecialById(ObjectId specialId, bool notifyStateChange = false)
        {
            // Only a registered, currently locked special changes, so an id is not added to the
            // checkpoint list twice while it stays unlocked.
            var special = GetSpecialById(specialId) as ILockableSpecial;
            if (special != null && special.IsUnlocked() == false)
            {
                special.Unlock();
                // Recorded so OnCheckpointRespawn can relock it if a respawn happens before
                // another checkpoint activation.
                m_unlockedSpecialIdFromLastCheckpoint.Add(specialId);

                if (m_specialManagerSaveData != null)
                {
                    m_specialManagerSaveData.SetSpecialUnlocked(specialId);

                    // The unlock event fires only when save data exists.
                    if (m_onSpecialUnlockedEvent != null)
                    {
                        m_onSpecialUnlockedEvent(specialId);
                    }
                }


                // Only callers passing true, such as UnlockBrigadeSpecial, notify the item-state
                // observer, and the notice is tagged as a skill whatever the special type.
                if (notifyStateChange)
                {
                    var itemChangeStateObserver = ItemChangeStateObserver.Instance;
                    if (itemChangeStateObserver != null)
                    {
                        ItemChangeStateObserver.Instance.NotifyItemStateChanged(EChangingStatusItemType.eSkill, specialId);
                    }
                }
            }
        }

        public void LockSpecialById(ObjectId key)
        {
            // Unlike unlocking, there is no current-state check: Lock runs on any registered
            // special and its id is removed from the save, while the checkpoint list is left
            // untouched.
            var special = GetSpecialById(key) as ILockableSpecial;
            if (special != null)
            {
                special.Lock();

                if (m_specialManagerSaveData != null)
                {
                    m_specialManagerSaveData.SetSpecialLocked(key);
                }
            }
        }

        /// <summary>
        /// Takes the caller's list by ref and fills it with the character's specials in the order
        /// they were registered.
        /// </summary>
        public void FillSpecialListByChara(ObjectId charaId, ref List<ISpecial> specialCharaList)
        {
            List<ILockableSpecial> charaSpecialList = null;
            m_charaSpecialDictionary.TryGetValue(charaId, out charaSpecialList);

            // The caller's list is cleared and refilled. A character with no specials gets a null
            // list from TryGetValue and is left with an empty list.
            specialCharaList.Clear();

            if (charaSpecialList == null)
            {
                return;
            }

            for (int i = 0; i < charaSpecialList.Count; i++)
            {
                specialCharaList.Add(charaSpecialList[i]);
            }
        }

        public void AddSpecialArea(ObjectId specialId, SpecialArea specialArea)
        {
            HashSet<SpecialArea> specialAreaList = null;
            // Ids without an area set are ignored, so only specials that require an area collect
            // areas; the HashSet drops repeats.
            if (m_specialAreaDictionary.TryGetValue(specialId, out specialAreaList))
            {
                specialAreaList.Add(specialArea);
            }
        }

        public void RemoveSpecialArea(ObjectId specialId, SpecialArea specialArea)
        {
            HashSet<SpecialArea> specialAreaList = null;
            if (m_specialAreaDictionary.TryGetValue(specialId, out specialAreaList))
            {
                specialAreaList.Remove(specialArea);
            }
        }

        /// <summary>
        /// Returns null for an id that has no area set.
        /// </summary>
        public HashSet<SpecialArea> GetSpecialAreaSet(ObjectId specialId)
        {
            HashSet<SpecialArea> specialAreaList = null;
            m_specialAreaDictionary.TryGetValue(specialId, out specialAreaList);
            return specialAreaList;
        }

        public void SubscribeToSpecialUnlockedEvent(OnSpecialUnlockedEvent specialUnlockedDelegate)
        {
            // Contains compares delegates by target and method, so subscribing the same handler
            // twice keeps one entry.
            if (m_onSpecialUnlockedEvent != null && m_onSpecialUnlockedEvent.GetInvocationList().Contains(specialUnlockedDelegate))
            {
                return;
            }
            m_onSpecialUnlockedEvent += specialUnlockedDelegate;
        }

        public void UnsubscribeFromSpecialUnlockedEvent(OnSpecialUnlockedEvent specialUnlockedDelegate)
        {
            // Skipped when no handler is registered; removing an absent handler otherwise leaves
            // the event unchanged.
            if (m_onSpecialUnlockedEvent == null)
            {
                return;
            }
            m_onSpecialUnlockedEvent -= specialUnlockedDelegate;
        }

        public void SubscribeToSpecialUsageEvent(OnSpecialUsageEvent specialUsageEvent)
        {
            if (m_onSpecialUsageEvent != null && m_onSpecialUsageEvent.GetInvocationList().Contains(specialUsageEvent))
            {
                return;
            }
            m_onSpecialUsageEvent += specialUsageEvent;
        }

        public void UnsubscribeFromSpecialUsageEvent(OnSpecialUsageEvent specialUsageEvent)
        {
            if (m_onSpecialUsageEvent == null)
            {
                return;
            }
            m_onSpecialUsageEvent -= specialUsageEvent;
        }

        /// <summary>
        /// Relocks everything unlocked since the last checkpoint activation and forgets the list.
        /// Example: unlocking A and B, then respawning, locks both again and drops them from the
        /// save.
        /// </summary>
        private void OnCheckpointRespawn(ObjectId Id)
        {
            for (int i = 0; i < m_unlockedSpecialIdFromLastCheckpoint.Count; i++)
            {
                var specialId = m_unlockedSpecialIdFromLastCheckpoint[i];
                LockSpecialById(specialId);
            }

            m_unlockedSpecialIdFromLastCheckpoint.Clear();
        }

        /// <summary>
        /// Activating a checkpoint commits the unlocks so far, because clearing the list keeps them
        /// from being relocked on respawn.
        /// </summary>
        private void OnCheckpointActivation(ObjectId Id)
        {
            m_unlockedSpecialIdFromLastCheckpoint.Clear();
        }

        private event OnSpecialUnlockedEvent m_onSpecialUnlockedEvent;
        private event OnSpecialUsageEvent m_onSpecialUsageEvent;

        /// <summary>
        /// The four Fill methods copy their typed list into ILockableSpecial entries and run
        /// FillDictionaries; InitializeSpecial calls them in this order.
        /// </summary>
        private void FillSkills(Brigade brigade)
        {
            var skillSpecialList = new List<ILockableSpecial>();
            for (int i = 0; i < skillList.Count; ++i)
            {
                skillSpecialList.Add(skillList[i]);
            }

            FillDictionaries(skillSpecialList, brigade);
        }

        private void FillSuper(Brigade brigade)
        {
            var superSpecialList = new List<ILockableSpecial>();
            for (int i = 0; i < superList.Count; ++i)
            {
                superSpecialList.Add(superList[i]);
            }

            FillDictionaries(superSpecialList, brigade);
        }

        private void FillStatModifier(Brigade brigade)
        {
            var statSpecialList = new List<ILockableSpecial>();
            for (int i = 0; i < statModifierList.Count; ++i)
            {
                statSpecialList.Add(statModifierList[i]);
            }

            FillDictionaries(statSpecialList, brigade);
        }

        private void FillBonusSkill(Brigade brigade)
        {
            var bonusSpecialList = new List<ILockableSpecial>();
            for (int i = 0; i < bonusSkillList.Count; ++i)
            {
                bonusSpecialList.Add(bonusSkillList[i]);
            }

            FillDictionaries(bonusSpecialList, brigade);
        }

        private void FillDictionaries(List<ILockableSpecial> specialList, Brigade brigade)
        {
            for (int i = 0; i < specialList.Count; ++i)
            {
                var special = specialList[i];

                // Brigade and manager are set before Unlock or Lock, since a StatModifier applies
                // its stat change through the brigade.
                special.SetBrigade(brigade);
                special.SetSpecialManager(this);

                var specialId = special.GetId();
                m_specialDictionary[specialId] = special;

                var charaId = special.GetAssociatedCharaId();

                List<ILockableSpecial> charaSpecialList = null;
                // TryGetValue leaves null for a new character, so a fresh list is made and stored.
                m_charaSpecialDictionary.TryGetValue(charaId, out charaSpecialList);

                if (charaSpecialList == null)
                {
                    charaSpecialList = new List<ILockableSpecial>();
                }

                charaSpecialList.Add(special);

                m_charaSpecialDictionary[charaId] = charaSpecialList;

                // A special starts unlocked from its own flag or from a saved unlock; otherwise it
                // is locked.
                if (special.StartUnlocked() || m_specialManagerSaveData.IsSpecialUnlocked(specialId))
                {
                    special.Unlock();
                }
                else
                {
                    special.Lock();
                }

                if (special.RequireSpecialArea())
                {
                    // Each initialization gives a new empty set, dropping any areas registered
                    // before.
                    m_specialAreaDictionary[specialId] = new HashSet<SpecialArea>();
                }
            }
        }
    }
}
