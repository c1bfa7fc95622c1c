using System;
using Storybook.Utils;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// A level object that breaks after taking a given amount of damage. Hits reach it through its
    /// Character; it counts their damage, raises its own damage event once the count is updated
    /// (so listeners such as BreakableAudioInput read the new percentage) and kills the Character
    /// when the count reaches the resistance. The damage and the broken flag are kept at
    /// checkpoints and quick respawns and in the checkpoint section of the save.
    /// </summary>
    public class Breakable : MonoBehaviour, IRestorableObject
    {
        [Serializable]
        public class BreakableSaveState : SavableData
        {
            public float damage = 0.0f;
            public bool broken = false;
        }

        [Tooltip("The character that receives the hits")]
        public Character character;

        [Tooltip("Damage needed to break the object")]
        public float resistance = 1.0f;

        [Tooltip("Sent after each hit has been counted, with the hit's parameters")]
        public EventWithParameters damageEvent = new EventWithParameters();

        public GameEventObserver eventObserver = new GameEventObserver();

        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;

        private float m_damage;
        private bool m_broken;
        private BreakableSaveState m_saveState = new BreakableSaveState();

        /// <summary>
        /// Damage taken over resistance: 0 when whole, 1 or more once broken.
        /// </summary>
        public float GetDamagePercentage()
        {
            if (resistance <= 0.0f)
            {
                return 1.0f;
            }

            return m_damage / resistance;
        }

        public void SaveState(ObjectId respawnerId)
        {
            PrepareSaveState();
        }

        /// <summary>
        /// A broken object stays off; a whole one comes back alive with the saved damage.
        /// </summary>
        public void RestoreState(ObjectId respawnerId)
        {
            m_damage = m_saveState.damage;
            m_broken = m_saveState.broken;

            if (m_broken)
            {
                character.IsDead = true;
                character.gameObject.SetActive(false);
            }
            else
            {
                character.ResetCharacterState();
                character.gameObject.SetActive(true);
            }
        }

        private void Awake()
        {
            if (character == null)
            {
                character = GetComponent<Character>();
            }
        }

        private void Start()
        {
            if (character.damageReceivedEvent.damageEvent == null)
            {
                character.damageReceivedEvent.damageEvent = new EventWithParameters();
            }
            character.damageReceivedEvent.damageEvent.AddListener(OnDamageReceived);

            eventObserver.SetOnCheckpointActivated(SaveState);
            eventObserver.SetOnCheckpointRespawn(RestoreState);
            eventObserver.SetOnQuickRespawnActivated(SaveState);
            eventObserver.SetOnQuickRespawnRespawn(RestoreState);

            if (savableObject != null)
            {
                StorybookSaveGameDataConfig saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                m_saveState = savableObject.InitAndRetrieveSavableData(m_saveState, saveGameDataConfig.GetCheckpointSectionId(),
                    PrepareSaveState, PrepareSaveState, SavableObject.SaveMode.SAVE_ALWAYS) as BreakableSaveState;

                RestoreState(null);
            }
        }

        private void OnDestroy()
        {
            if (character != null && character.damageReceivedEvent.damageEvent != null)
            {
                character.damageReceivedEvent.damageEvent.RemoveListener(OnDamageReceived);
            }
        }

        private void OnDamageReceived(EventParameters parameters)
        {
            if (m_broken)
            {
                return;
            }

            m_damage += parameters.GetFloatParameter(DamageEvent.DAMAGE_PARAM);
            m_broken = m_damage >= resistance;

            if (damageEvent != null)
            {
                damageEvent.Invoke(parameters);
            }

            if (m_broken)
            {
                character.SetDead(DeathType.NORMAL);
            }
        }

        private void PrepareSaveState()
        {
            m_saveState.damage = m_damage;
            m_saveState.broken = m_broken;
        }
    }
}
