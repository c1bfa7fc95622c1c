/*
 * Transition rule asset that fires when the Pause button is pressed, unless pausing is blocked.
 * Init caches the input reader and hooks listeners on the save, respawn and dialog systems.
 * Shutdown removes them from whichever systems still exist. Preparing savable data, a death or
 * door respawn, or an active dialog clears the flag. A saved slot, the end of such a respawn, or a
 * finished dialog sets it again. Because each handler just overwrites the flag, overlapping events
 * leave it at the value of the latest one.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(
        fileName = "PauseMenuTransitionRule",
        menuName = "GameDB/TransitionRule/PauseMenuTransitionRule",
        order = 1)
    ]
    public class PauseMenuTransitionRule : TransitionRule
    {
        InputReader m_inputReader;

        /// <summary>
        /// Wrappers are stored so the exact same listener objects can be removed in Shutdown.
        /// </summary>
        ListenerMethod<ObjectId, ObjectId, SaveGameMessage> m_onSlotSectionMethod;
        ListenerMethod<ObjectId, SaveGameMessage> m_onSlotEventMethod;

        ListenerMethod<RespawnType> m_onStartRespawnMethod;
        ListenerMethod<RespawnType> m_onEndRespawnMethod;

        /// <summary>
        /// True by default, so pausing works before any blocking event has arrived.
        /// </summary>
        bool m_pausable = true;

        public override void Init()
        {
            m_inputReader = InputReader.Instance;

            m_onSlotSectionMethod = new ListenerMethod<ObjectId, ObjectId, SaveGameMessage>(
                OnSlotSectionEvent);
            m_onSlotEventMethod = new ListenerMethod<ObjectId, SaveGameMessage>(
                OnSlotEvent);
            SaveSystem.Instance.SubscribeToPrepareSavableDataEvent(m_onSlotSectionMethod);
            SaveSystem.Instance.SubscribeToSlotSavedEvent(m_onSlotEventMethod);

            m_onStartRespawnMethod = new ListenerMethod<RespawnType>(OnStartRespawn);
            m_onEndRespawnMethod = new ListenerMethod<RespawnType>(OnEndRespawn);
            MainRespawnSystem.Instance.SubscribeToStartRespawn(m_onStartRespawnMethod);
            MainRespawnSystem.Instance.SubscribeToEndRespawn(m_onEndRespawnMethod);

            DialogSystem.Instance.SubscribeToDialogStateEvent(DialogStateEvent);
        }

        public override void Shutdown()
        {
            // Null checks skip systems that were destroyed before this rule shut down.
            if (SaveSystem.Instance != null)
            {
                SaveSystem.Instance.UnsubscribeFromPrepareSavableDataEvent(m_onSlotSectionMethod);
                SaveSystem.Instance.UnsubscribeFromSlotSavedEvent(m_onSlotEventMethod);
            }

            if (MainRespawnSystem.Instance != null)
            {
                MainRespawnSystem.Instance.UnsubscribeToStartRespawn(m_onStartRespawnMethod);
                MainRespawnSystem.Instance.UnsubscribeToEndRespawn(m_onEndRespawnMethod);
            }

            if (DialogSystem.Instance != null)
            {
                DialogSystem.Instance.UnsubscribeFromDialogStateEvent(DialogStateEvent);
            }
        }

        public override bool Evaluate()
        {
            // Input is only polled while m_pausable is true, because of short-circuit evaluation.
            return m_pausable && m_inputReader.GetButtonDown(InputConsts.Action.Pause);
        }

        void OnSlotSectionEvent(ObjectId slotId, ObjectId sectionId, SaveGameMessage saveGameMessage)
        {
            m_pausable = false;
        }

        void OnSlotEvent(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            m_pausable = true;
        }

        void OnStartRespawn(RespawnType type)
        {
            // Respawn types other than DEATH and DOOR do not affect pausing.
            if (type == RespawnType.DEATH || type == RespawnType.DOOR)
            {
                m_pausable = false;
            }
        }

        void OnEndRespawn(RespawnType type)
        {
            if (type == RespawnType.DEATH || type == RespawnType.DOOR)
            {
                m_pausable = true;
            }
        }

        private void DialogStateEvent(DialogState dialogState)
        {
            // Any dialog state besides Active or Finished keeps the current flag.
            if (dialogState == DialogState.Active)
            {
                m_pausable = false;
            }
            else if (dialogState == DialogState.Finished)
            {
                m_pausable = true;
            }
        }
    }
}
