using UnityEngine;
using System.Collections.Generic;

namespace Storybook
{
    /// <summary>
    /// Container class for the UI elements. It is a Singleton.
    /// 
    /// Use this class get access to the different types of UI elements like Heroes, Skills, Credits, etc.
    /// </summary>
    public class MenuDB : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake and never cleared, so it keeps pointing at the first instance for
        /// the rest of the run.
        /// </summary>
        private static MenuDB m_instance = null;

        // Credits 
        [SerializeField] CreditsUI_DB m_creditsUIDB = null;

        // Credits Fake
        [SerializeField] CreditsUI_DB m_fakeCreditsUIDB = null;

        // Brigade
        [SerializeField] BrigadeUI_DB m_brigadeUIDB = null;

        // Heroes
        [SerializeField] List<BrigadeHeroUI_DB> m_heroesUIDB = null;

        // Skill Actions
        [SerializeField] List<SkillActionUI_DB> m_skillsActionsUIDB = null;

        // NPC Characters
        [SerializeField] List<NPCharacterUI_DB> m_npcsUIDB = null;

        // Tutorials
        [SerializeField] List<TutorialUI_DB> m_tutorialUIDB = null;

        // Hints
        [SerializeField] List<HintUI_DB> m_hintUIDB = null;

        // Sector's name by Id
        [SerializeField] List<SectorNameUI_DB> m_sectorNameUIDB = null;

        // Quest notice i.e FoundObject, Completed
        [SerializeField] List<QuestNoticeUI_DB> m_questNoticeUIDB = null;


        // Common Locked items data
        [SerializeField] CommonLockedItemsInfoUI_DB m_commonLockedItemsUIDB = null;

        // NPC common info 
        [SerializeField] NPCCommonInfoUI_DB m_npcCommonInfoUIDB = null;

        void Awake()
        {
            // A second MenuDB arriving with a later scene removes its whole GameObject, so every
            // asset link must live on the first one loaded.
            if (m_instance != null && m_instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                // Kept across scene loads so the Find methods stay usable after the scene that
                // created it is unloaded.
                DontDestroyOnLoad(gameObject);
                m_instance = this;
            }
        }

        /// <summary>
        /// Returns the instance of this object.
        /// </summary>
        public static MenuDB Instance { get { return m_instance; } }

        /// <summary>
        /// Returns the CreditsUI data.
        /// </summary>
        public CreditsUI_DB CreditsUI { get { return m_creditsUIDB; } }

        /// <summary>
        /// Returns the fake CreditsUI data.
        /// </summary>
        public CreditsUI_DB FakeCreditsUI { get { return m_fakeCreditsUIDB; } }

        /// <summary>
        /// Returns the BrigadeUI data.
        /// </summary>
        public BrigadeUI_DB BrigadeUI { get { return m_brigadeUIDB; } }

        /// <summary>
        /// Returns a collection of all the configured heroes's UI data.
        /// </summary>
        public List<BrigadeHeroUI_DB> HeroesUIDB { get { return m_heroesUIDB; } }

        /// <summary>
        /// Returns a collection of all the configured skill actions' UI data.
        /// </summary>
        public List<SkillActionUI_DB> SkillsActionsUIDB { get { return m_skillsActionsUIDB; } }

        /// <summary>
        /// Returns a collection of all the configured NPCs' UI data.
        /// </summary>
        public List<NPCharacterUI_DB> NPCHaractesUIDB { get { return m_npcsUIDB; } }

        /// <summary>
        /// Returns a collection of all the configured tutorials' UI data.
        /// </summary>
        public List<TutorialUI_DB> TutorialUIDB { get { return m_tutorialUIDB; } }

        /// <summary>
        /// Returns a collection of all the configured hints' UI data.
        /// </summary>
        public List<HintUI_DB> HintUIDB { get { return m_hintUIDB; } }

        /// <summary>
        /// Returns a collection of all the configured sector names' UI data.
        /// </summary>
        public List<SectorNameUI_DB> SectorNameUIDB { get { return m_sectorNameUIDB; } }

        /// <summary>
        /// Shared data for locked items, used wherever a per-item entry has nothing of its own.
        /// </summary>
        public CommonLockedItemsInfoUI_DB CommonLockedItemsInfoUIDB { get { return m_commonLockedItemsUIDB; } }
        public NPCCommonInfoUI_DB NPCCommonInfoUIDB { get { return m_npcCommonInfoUIDB; } }

        /// <summary>
        /// Returns the hero ui data with the given Id, returns null of no hero is found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public BrigadeHeroUI_DB FindHeroById(ObjectId id)
        {
            // List.Find returns the first match or null, so a duplicate Id is shadowed by the
            // earlier entry. A null list throws here.
            var hero = m_heroesUIDB.Find((heroData) =>
            {
                return heroData.Id == id;
            });

            return hero;
        }

        /// <summary>
        /// Returns the skill action ui data with the given Id, returns null of no skill Id is found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SkillActionUI_DB FindSkillActionById(ObjectId id)
        {
            // First match wins; entries with the same Id further down the list are never returned.
            var skill = m_skillsActionsUIDB.Find((skillData) =>
            {
                return skillData.Id == id;
            });

            return skill;
        }


        /// <summary>
        /// Returns the NPC ui data with the given Id, returns null of no NPC Id is found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public NPCharacterUI_DB FindNPCById(ObjectId id)
        {
            // Returns null when no NPC asset carries this Id; callers must check before reading
            // texts or images.
            var npc = m_npcsUIDB.Find((npcData) =>
            {
                return npcData.Id == id;
            });

            return npc;
        }

        /// <summary>
        /// Returns the tutorial ui data with the given Id, returns null of no tutorial Id is found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TutorialUI_DB FindTutorialById(ObjectId id)
        {
            // Matches on the tutorial's unique Id, not on its UnlockedById.
            var hint = m_tutorialUIDB.Find((skillData) =>
            {
                return skillData.Id == id;
            });

            return hint;
        }

        /// <summary>
        /// Returns the hint ui data with the given Id, returns null of no hint Id is found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public HintUI_DB FindHintById(ObjectId id)
        {
            // Returns null for an Id that is not configured.
            var hint = m_hintUIDB.Find((skillData) =>
            {
                return skillData.Id == id;
            });

            return hint;
        }

        /// <summary>
        /// Returns the sector name ui data with the given Id, returns null of no sector name Id is found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SectorNameUI_DB FindSectorNameById(ObjectId id)
        {
            // Looks up by sector Id; the name text to show is SectorNameText on the result.
            var ui = m_sectorNameUIDB.Find((sectorNameData) =>
            {
                return sectorNameData.Id == id;
            });

            return ui;
        }

        /// <summary>
        /// Both the quest Id and the task type must match; the first entry that matches both is
        /// returned, or null. NoticeUIType plays no part in the match.
        /// </summary>
        public QuestNoticeUI_DB FindQuestNoticeByQuestIdAndType(ObjectId id, Task.TaskType eType)
        {
            var questnotice = m_questNoticeUIDB.Find((qestNoticeData) =>
            {
                return (qestNoticeData.QuestId == id && qestNoticeData.EventType == eType);
            });

            return questnotice;
        }
    }
}
