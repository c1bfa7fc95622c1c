using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// A non-player character of the story, on the object of its Character. Its FSM sets its
    /// quest state (SetNPCState) and happy flag (SetNPCHappy); the state is shown by the hint icon
    /// of its interaction area, kept in the checkpoint section of the save and announced to the
    /// item observer. It registers itself with NPCSystem, so its state can be read once it is gone.
    /// </summary>
    public class Npc : MonoBehaviour
    {
        public enum State
        {
            NONE,
            READY,
            INTERACTABLE,
            QUEST,
            WAITING,
            ACCOMPLISHED,
            FINISHED,
            RETURN,
        }

        [Serializable]
        public class NPCSaveState : SavableData
        {
            public State state = State.READY;
            public bool isHappy = false;
        }

        [Tooltip("The character of this NPC; its characterId is the NPC Id")]
        public Character character;

        [Tooltip("Interaction area that shows the state icon")]
        public NPCAreaBehaviour areaBehaviour;

        [Tooltip("True for the copy of the NPC that lives in the library")]
        public bool libraryVersion;

        [Tooltip("Quest whose FIND tasks turn WAITING into RETURN")]
        public ObjectId lostObjectQuestId = new ObjectId("Lost Object Quest Id", ObjectId.Usage.Animator);

        [Tooltip("State before anything is saved")]
        public State initialState = State.READY;

        [Header("Interaction")]
        [Tooltip("FSM told when the brigade interacts inside the area")]
        public PlayMakerFSM targetFSM;

        public string interactionEventName = "NpcInteraction";

        [Header("Happy")]
        [Tooltip("Animator bool of the character set by the happy flag")]
        public ObjectId happyParam = new ObjectId("Happy", ObjectId.Usage.Animator);

        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;

        private State m_state;
        private bool m_isHappy;
        private bool m_brigadeInArea;
        private NPCSaveState m_saveState = new NPCSaveState();

        public bool IsHappy
        {
            get { return m_isHappy; }
            set
            {
                m_isHappy = value;
                ApplyHappy();
            }
        }

        public State GetState()
        {
            return m_state;
        }

        /// <summary>
        /// Shows the new state on the area icon and, when it differs from the current one, tells
        /// the item observer that this NPC changed.
        /// </summary>
        public void SetState(State state)
        {
            bool changed = state != m_state;
            m_state = state;

            if (areaBehaviour != null)
            {
                areaBehaviour.SetState(m_state);
            }

            if (changed)
            {
                ItemChangeStateObserver itemChangeStateObserver = ItemChangeStateObserver.Instance;
                if (itemChangeStateObserver != null)
                {
                    itemChangeStateObserver.NotifyItemStateChanged(EChangingStatusItemType.eNPC, character.characterId);
                }
            }
        }

        /// <summary>
        /// Rescued once it has left READY (NONE counts as never met).
        /// </summary>
        public bool HasBeenRescued()
        {
            return m_state != State.READY && m_state != State.NONE;
        }

        private void Awake()
        {
            if (character == null)
            {
                character = GetComponent<Character>();
            }

            m_state = initialState;
            m_saveState.state = initialState;
        }

        private void Start()
        {
            if (savableObject != null)
            {
                StorybookSaveGameDataConfig saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                m_saveState = savableObject.InitAndRetrieveSavableData(m_saveState, saveGameDataConfig.GetCheckpointSectionId(),
                    PrepareSaveState, PrepareSaveState, SavableObject.SaveMode.SAVE_ALWAYS) as NPCSaveState;

                // The saved state is taken back silently: it is not a change.
                m_state = m_saveState.state;
                m_isHappy = m_saveState.isHappy;
                ApplyHappy();
            }

            if (areaBehaviour != null)
            {
                areaBehaviour.SetState(m_state);
                areaBehaviour.RegisterOnEnterChange(OnAreaEnterChange);
            }

            NPCSystem npcSystem = NPCSystem.Instance;
            if (npcSystem != null)
            {
                SavableUID savableUID = savableObject != null ? savableObject.savableUID : null;
                npcSystem.InsertNPC(this, character.characterId, lostObjectQuestId, savableUID);
            }
        }

        private void OnDestroy()
        {
            if (areaBehaviour != null)
            {
                areaBehaviour.UnregisterOnEnterChange(OnAreaEnterChange);
            }
        }

        /// <summary>
        /// Each interaction press made inside the area is sent to the FSM.
        /// </summary>
        private void Update()
        {
            if (m_brigadeInArea && Brigade.BrigadeInputManager.Interaction && targetFSM != null)
            {
                targetFSM.SendEvent(interactionEventName);
            }
        }

        private void OnAreaEnterChange(bool entered, Collider2D collider)
        {
            m_brigadeInArea = entered;
        }

        private void PrepareSaveState()
        {
            m_saveState.state = m_state;
            m_saveState.isHappy = m_isHappy;
        }

        private void ApplyHappy()
        {
            if (character != null && character.animator != null)
            {
                character.animator.SetBool(happyParam, m_isHappy);
            }
        }
    }
}
