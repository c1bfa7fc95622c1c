using System.Collections.Generic;
using UnityEngine;

namespace Storybook.Tests
{
    internal static partial class Host
    {
        public static ObjectId Id(string name)
        {
            return new ObjectId(name, ObjectId.Usage.Animator);
        }

        /// <summary>An item observer whose notes are gathered as "type:id".</summary>
        public static List<string> ObserveItems()
        {
            List<string> notes = new List<string>();
            Build<ItemChangeStateObserver>().SubscribeToItemChangeStateEvent((type, id) => notes.Add(Note(type, id)));
            return notes;
        }

        public static string Note(EChangingStatusItemType type, ObjectId id)
        {
            return type + ":" + id.Id;
        }

        /// <summary>A dialog as the scene's data holds it: its id and lines, each line (line id, speaker id).</summary>
        public static Dialog Dialog(string id, params string[] lineAndSpeaker)
        {
            Dialog dialog = new Dialog { DialogId = Id(id) };
            List<DialogLine> lines = new List<DialogLine>();
            for (int i = 0; i < lineAndSpeaker.Length; i += 2)
            {
                lines.Add(new DialogLine { Id = Id(lineAndSpeaker[i]), SpeakerId = Id(lineAndSpeaker[i + 1]), TextId = Id(lineAndSpeaker[i] + ".text") });
            }
            Set(dialog, "mSequence", lines);
            return dialog;
        }

        public static DialogSystem DialogSystem(params Dialog[] dialogs)
        {
            return Build<DialogSystem>(d =>
            {
                d.gameEventObserver = new GameEventObserver();
                d.Baloons = new List<Balloon>();
                d.Dialogs = new List<Dialog>(dialogs);
            });
        }

        public static EntitySpeaker Speaker(string id)
        {
            return Build<EntitySpeaker>(s => Set(s, "mSpeakerId", Id(id)), id);
        }

        /// <summary>A quest of the scene's data: its NPC and one task of each given type.</summary>
        public static Quest Quest(string id, string npc, params Task.TaskType[] tasks)
        {
            Quest quest = new Quest(Id(id)) { NPCId = Id(npc) };
            foreach (Task.TaskType type in tasks)
            {
                quest.TaskList.Add(new Task(Id(id + "." + type)) { Type = type });
            }
            return quest;
        }

        public static QuestSystem QuestSystem(params Quest[] quests)
        {
            return Build<QuestSystem>(q =>
            {
                q.gameEventObserver = new GameEventObserver();
                q.questList = new List<Quest>(quests);
            });
        }

        /// <summary>An NPC on its character, in the given first state.</summary>
        public static Npc Npc(string id, Npc.State initial, string lostObjectQuest = "")
        {
            GameObject go = new GameObject(id);
            go.SetActive(false);
            Character character = go.AddComponent<Character>();
            character.characterId = Id(id);
            Npc npc = go.AddComponent<Npc>();
            npc.initialState = initial;
            npc.lostObjectQuestId = Id(lostObjectQuest);
            go.SetActive(true);
            return npc;
        }

        /// <summary>A UI speech balloon, hidden until a line shows it, growing in the given time.</summary>
        public static Balloon Balloon(string id, float growTime)
        {
            GameObject go = new GameObject(id, typeof(RectTransform));
            go.SetActive(false);
            BaloonEffect effect = go.AddComponent<BaloonEffect>();
            effect.Configuration.CompletionTime = growTime;
            effect.BalloonMaterialProperties = go.AddComponent<MaterialProperties>();
            effect.Text = go.AddComponent<TMPro.TextMeshProUGUI>();
            Balloon balloon = go.AddComponent<Balloon>();
            balloon.BaloonId = Id(id);
            balloon.baloonEffect = effect;
            return balloon;
        }

        /// <summary>The localization of the given language holding the given (text id, text) pairs.</summary>
        public static LocalizationSystem Texts(SystemLanguage language, params string[] idAndText)
        {
            List<LocalizationItem> items = new List<LocalizationItem>();
            for (int i = 0; i < idAndText.Length; i += 2)
            {
                items.Add(new LocalizationItem(idAndText[i], idAndText[i + 1]));
            }
            Build<PlatformSystem>();
            return Build<LocalizationSystem>(l =>
            {
                l.fallbackLanguage = language;
                l.AllLocalizations = new List<LocalizationData> { new LocalizationData { language = language, items = items } };
            });
        }
            /// <summary>
        /// Runs the body over a save folder of its own, then waits for the save thread, clears
        /// the world and the folder and puts the old path back.
        /// </summary>
        public static void WithSaveFolder(System.Action body)
        {
            string oldPath = Application.persistentDataPath;
            Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "storybook-story-" + System.Guid.NewGuid().ToString("N"));
            try
            {
                body();
            }
            finally
            {
                RunUntilSaved(() => SaveSystem.Instance == null || !SaveSystem.Instance.IsSystemBusy());
                ResetWorld();
                if (System.IO.Directory.Exists(Application.persistentDataPath))
                {
                    System.IO.Directory.Delete(Application.persistentDataPath, true);
                }
                Application.persistentDataPath = oldPath;
            }
        }

        /// <summary>Saves the gameplay slot 0 and runs frames until it is written.</summary>
        public static bool SaveSlot0(SaveSystem saveSystem)
        {
            bool saved = false;
            saveSystem.SubscribeToSlotSavedEvent((slot, message) => saved |= slot == Slot0);
            saveSystem.SaveSlot(Slot0, new SaveGameMessage(), SaveSystem.OperationMode.BLOCKING);
            return RunUntilSaved(() => saved && !saveSystem.IsSystemBusy());
        }
    }
}
