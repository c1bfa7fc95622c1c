/*
 * Keeps a map from NPC id to that NPC's live scene reference, lost-object quest id and savable id,
 * so an NPC's state can be asked for even when it is not in the loaded scene. Registration goes
 * through InsertNPC. The map is flattened into a saved list by PrepareSaveState and rebuilt from
 * that list in Start. GetNPCState reads the live NPC when one is registered, otherwise that NPC's
 * checkpoint save. A WAITING result becomes RETURN once the quest's FIND tasks are done. The
 * off-scene lookup uses objects created in Start, so it needs Start to have run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class NPCSystem : MonoBehaviour
    {
        private static NPCSystem m_instance;        

        /// <summary>
        /// When left null, Start skips persistence, and the map holds only NPCs registered at
        /// runtime.
        /// </summary>
        [SerializeField] SavableObject savableObject = null;

        StorybookSaveGameDataConfig m_saveGameDataConfig = null;

        /// <summary>
        /// A single helper component, added in Start, reused for every off-scene lookup: its
        /// savableUID is swapped to the NPC being asked about before reading.
        /// </summary>
        SavableObject m_npcSavableObject = null;

        [System.Serializable]
        public class  NPCSystemSaveState : SavableData
        {
            public List<NPCSystem.NPCData> NPCDataList = new List<NPCSystem.NPCData>();            
        }

        NPCSystemSaveState m_saveState = new NPCSystemSaveState(); 

        Dictionary<ObjectId, NPCData> m_npcDataMap = new Dictionary<ObjectId, NPCData>();

        Npc.NPCSaveState m_npcSaveState = new Npc.NPCSaveState();

        [System.Serializable]
        public struct NPCData
        {
            /// <summary>
            /// Scene references are not saved, so restored entries have a null reference until that
            /// NPC calls InsertNPC again.
            /// </summary>
            [System.NonSerialized]
            public Npc npcReference;
            public ObjectId npcId;
            public ObjectId lostObjectQuestId;
            public SavableUID npcSavableUID;
        }

        public static NPCSystem Instance { get { return m_instance; } }

        /// <summary>
        /// The first call for an id stores every field. Later calls only refresh the scene
        /// reference, so the quest id and savable id from the first or restored entry are kept.
        /// </summary>
        public void InsertNPC(Npc npcReference, ObjectId npcId, ObjectId lostObjectQuestId, SavableUID npcSavableUID)
        {
            if(!m_npcDataMap.ContainsKey(npcId))
            {
                NPCData newNpcData = new NPCData()
                {
                    npcReference = npcReference,
                    npcId = npcId,
                    lostObjectQuestId = lostObjectQuestId,
                    npcSavableUID = npcSavableUID
                };
                m_npcDataMap[npcId] = newNpcData;
            }
            else
            {
                NPCData npcData = m_npcDataMap[npcId];
                npcData.npcReference = npcReference;
                m_npcDataMap[npcId] = npcData;
            }
        }

        public Npc.State GetNPCState(ObjectId npcId)
        {
            // Ids that were never registered report READY.
            Npc.State state = Npc.State.READY;
            NPCData npcData = new NPCData();            
            if (m_npcDataMap.TryGetValue(npcId, out npcData))
            {
                if(npcData.npcReference != null)
                {
                    state = npcData.npcReference.GetState();
                }
                else
                {                    
                    // The NPC is not in the scene, so its own saved state is read from the
                    // checkpoint section using its stored savable id.
                    m_npcSavableObject.savableUID = npcData.npcSavableUID;
                    m_npcSaveState = m_npcSavableObject.RetrieveSavableData(m_saveGameDataConfig.GetCheckpointSectionId()) as Npc.NPCSaveState;
                    state = m_npcSaveState.state;                    
                }

                // For example, a saved state of WAITING becomes RETURN when every FIND task of
                // lostObjectQuestId is completed, and otherwise stays WAITING.
                if (state == Npc.State.WAITING)
                {
                    bool wasLostObjectFound = QuestSystem.Instance.IsTasksOfQuestCompleted(npcData.lostObjectQuestId, Task.TaskType.FIND);

                    state = wasLostObjectFound ? Npc.State.RETURN : Npc.State.WAITING;
                }                                               
            }
            return state;
        }

        public bool IsInCurrentScene(ObjectId npcId)
        {
            NPCData npcData;
            // On a miss, TryGetValue leaves the default struct, whose reference is null, so
            // unknown ids report false.
            m_npcDataMap.TryGetValue(npcId, out npcData);
            return npcData.npcReference != null;
        }

        private void Awake()
        {
            if (m_instance != null && m_instance != this)
            {
                // Only this component is destroyed, not its GameObject, and the exception then
                // stops Awake.
                Destroy(this);
                throw new System.Exception("An instance of this singleton already exists.");
            }
            else
            {
                m_instance = this;
            }
        }

        private void Start()
        {
            m_npcSavableObject = gameObject.AddComponent<SavableObject>();
            m_saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

            if (savableObject != null)
            {
                // PrepareSaveState serves as both the prepare and the init callback, so the saved
                // list always mirrors the map at that moment.
                m_saveState = savableObject.InitAndRetrieveSavableData(
                        m_saveState,
                        m_saveGameDataConfig.GetCheckpointSectionId(),
                        new SavableObject.PrepareSaveState(PrepareSaveState),
                        new SavableObject.InitSaveState(PrepareSaveState),
                        SavableObject.SaveMode.SAVE_ALWAYS
                        ) as NPCSystemSaveState;

                // Replays saved entries into the map; NPCs already registered before Start keep
                // their scene reference here.
                RestoreSaveState();
            }       
        }

        private void PrepareSaveState()
        {
            // The list is cleared first so entries are not duplicated across saves.
            m_saveState.NPCDataList.Clear();
            foreach (var npcData in m_npcDataMap)
            {
                m_saveState.NPCDataList.Add(npcData.Value);
            }
        }

        private void RestoreSaveState()
        {
            foreach(var data in m_saveState.NPCDataList)
            {
                // The foreach variable of a struct cannot be modified, so a copy is patched
                // instead.
                NPCData restored = data;
                NPCData existing;
                // A saved entry replaces the quest id and savable id of an already registered NPC,
                // but keeps its live reference.
                if (m_npcDataMap.TryGetValue(data.npcId, out existing))
                {
                    restored.npcReference = existing.npcReference;
                }
                m_npcDataMap[data.npcId] = restored;
            }
        }
    }
}
