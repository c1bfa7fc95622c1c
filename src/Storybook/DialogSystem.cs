/*
 * A scene singleton that owns every Dialog and every registered speaker and drives the one current
 * dialog. Start indexes Dialogs by DialogId and hooks each dialog's line-end callback to
 * OnLineFinished. StartDialog selects a dialog, gives it the shared balloon list and steps once to
 * show the first line. Later Step calls advance it, and on finishing they notify the external
 * listener, the item-state observer and any state subscribers. Speakers add themselves through
 * AddSpeaker and Dialog looks them up through GetSpeaker. Dialog states are saved at checkpoint
 * activation and restored at respawn, matched to dialogs by their enumeration order in the map.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace Storybook
{
    public class DialogSystem : MonoBehaviour
    {
        [Serializable]
        public class DialogSystemSaveState : SavableData
        {
            /// <summary>
            /// One entry per dialog, in the same order as mDialogMap is enumerated.
            /// </summary>
            public List<Dialog.DialogSaveState> dialogSaveStateList = new List<Dialog.DialogSaveState>();
        };

        [Header("List of All Baloons")]
        public List<Balloon> Baloons;

        public List<Dialog> Dialogs = new List<Dialog>();

        [Space(10)]
        public GameEventObserver gameEventObserver;

        public SavableObject savableObject;

        #region Custom Events

        public delegate void DialogStateEvent(DialogState dialogState);

        private event DialogStateEvent e_dialogStateEvent;

        /// <summary>
        /// A handler already in the invocation list is not added again, so subscribing twice still
        /// gives one call per event.
        /// </summary>
        public void SubscribeToDialogStateEvent( DialogStateEvent dialogStateEvent )
        {
            if( e_dialogStateEvent != null && e_dialogStateEvent.GetInvocationList().Contains(dialogStateEvent) )
            {
                return;
            }

            e_dialogStateEvent += dialogStateEvent;
        }

        public void UnsubscribeFromDialogStateEvent( DialogStateEvent dialogStateEvent )
        {
            if( e_dialogStateEvent == null )
            {
                return;
            }

            // Removing a handler that was never added leaves the event unchanged.
            e_dialogStateEvent -= dialogStateEvent;
        }

        #endregion

        #region Singleton Implementation

        private static DialogSystem m_instance;

        public static DialogSystem Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// A second instance removes only this component and leaves the first registered instance
        /// in place.
        /// </summary>
        private void Awake()
        {
            PROGRESS_CONTINUE.SetId("CONTINUE");
            PROGRESS_FINISH.SetId("FINISH");

            if( m_instance != null && m_instance != this)
            {
                Destroy(this);
                Debug.LogError("Instance already exists");
            }
            else
            {
                m_instance = this;
            }

            // Checkpoint respawn restores the saved dialog states, and checkpoint activation
            // captures them.
            gameEventObserver.SetOnCheckpointRespawn(OnCheckpointRespawn);
            gameEventObserver.SetOnCheckpointActivated(OnCheckpointActivation);
        }

        /// <summary>
        /// Only the registered instance clears the shared reference when it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if( m_instance == this )
            {
                m_instance = null;
            }
        }

        #endregion

        public ObjectId PROGRESS_CONTINUE = new ObjectId("CONTINUE", ObjectId.Usage.Animator);
        public ObjectId PROGRESS_FINISH = new ObjectId("FINISH", ObjectId.Usage.Animator);

        private UnityAction<DialogStatus> mOnLineFinished;

        private Dialog mCurrentDialog;

        
        /// <summary>
        /// Listener from the most recent Step call; it is invoked when a balloon finishes showing
        /// and again when the dialog finishes.
        /// </summary>
        private ListenerMethod mExternalCallbackMethod;

        private Dictionary<ObjectId, Dialog> mDialogMap = new Dictionary<ObjectId, Dialog>();

        private Dictionary<ObjectId, ISpeaker> mSpeakers = new Dictionary<ObjectId, ISpeaker>();

        private void Start()
        {
            //--------------------------------------------//
            // DialogMap Objects Setup
            //--------------------------------------------//
            mOnLineFinished = OnLineFinished;

            for( int index = 0; index < Dialogs.Count; index ++ )
            {
                Dialog currentDialog = Dialogs[index];
                currentDialog.SetOnLineEndCallback(mOnLineFinished);

                // Dialogs sharing a DialogId overwrite each other here, so only the later one can
                // be started.
                mDialogMap[currentDialog.DialogId] = currentDialog;
            }
            

            //--------------------------------------------//
            // Save related initializations
            //--------------------------------------------//
            if( savableObject != null )
            {
                StorybookSaveGameDataConfig storybookSaveGameDataConfig 
                    = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

                // PrepareSaveState is given for both callbacks, and the result is cast with as, so
                // a different data type yields null.
                m_saveState 
                    = savableObject.InitAndRetrieveSavableData(m_saveState, storybookSaveGameDataConfig.GetCheckpointSectionId(),
                          PrepareSaveState, PrepareSaveState, SavableObject.SaveMode.SAVE_ALWAYS) 
                      as DialogSystemSaveState;

                // Applies the loaded states right away, in map order.
                RestoreSaveState();
            }
        }

        private DialogSystemSaveState m_saveState = new DialogSystemSaveState();

        /// <summary>
        /// The status is ignored; only the stored external listener is triggered.
        /// </summary>
        private void OnLineFinished(DialogStatus status)
        {
            if( mExternalCallbackMethod != null )
            {
                mExternalCallbackMethod.Invoke();
            }
        }

        /// <summary>
        /// No current dialog counts as finished.
        /// </summary>
        public bool IsFinished()
        {
            if (mCurrentDialog == null)
            {
                return true;
            }

            return mCurrentDialog.IsLastLine();
        }

        public bool IsFinished(ObjectId dialogId)
        {
            Dialog dialog = null;

            // An unknown dialog id is logged and reported as not finished.
            if (!mDialogMap.TryGetValue(dialogId, out dialog))
            {
                string assetPath = string.Empty;

                Debug.LogErrorFormat("Dialog {0} not found.", assetPath);
                return false;
            }

            return dialog.GetState() == DialogState.Finished;
        }

        /// <summary>
        /// False when no dialog is current or when its balloon refuses to be skipped.
        /// </summary>
        public bool Interact(ListenerMethod OnHidden)
        {
            return mCurrentDialog != null && mCurrentDialog.Hide(OnHidden);
        }

        public void Step(ListenerMethod OnProgress)
        {
            if (mCurrentDialog != null)
            {
                mExternalCallbackMethod = OnProgress;

                // StartDialog resets the dialog to Inactive through Init, so its Step(null) always
                // takes this branch.
                if (mCurrentDialog.GetState() == DialogState.Inactive)
                {
                    mCurrentDialog.StartDialog();

                    if( e_dialogStateEvent != null)
                    {
                        e_dialogStateEvent(DialogState.Active);
                    }
                }
                else
                {
                    DialogState state = mCurrentDialog.Step();

                    if (state == DialogState.Finished)
                    {
                        // No balloon is shown for the finishing step, so the listener is called
                        // here instead of from OnLineFinished.
                        mExternalCallbackMethod.Invoke();

                        ItemChangeStateObserver itemChangeStateObserver = ItemChangeStateObserver.Instance;
                        if( itemChangeStateObserver != null )
                        {
                            // Reports the finished dialog to the item-state observer as a tutorial
                            // item, keyed by its DialogId.
                            itemChangeStateObserver.NotifyItemStateChanged(EChangingStatusItemType.eTutorial, mCurrentDialog.DialogId);
                        }
                        
                        if( e_dialogStateEvent != null)
                        {
                            e_dialogStateEvent(DialogState.Finished);
                        }
                    }
                }
                    
            }
        }

        public ObjectId GetLastLine()
        {
            if( mCurrentDialog != null )
            {
                return mCurrentDialog.GetLastLine();
            }

            // Null when no dialog has been started.
            return null;
        }

        public void StartDialog(ObjectId DialogId)
        {
            if (!mDialogMap.TryGetValue(DialogId, out mCurrentDialog))
            {
                Debug.LogError("DialogMap does not contain requested Dialog");
                return;
            }

            // Init sets the dialog back to Inactive on every start, so a finished or restored
            // dialog plays again from its first line.
            mCurrentDialog.Init(Baloons);
            Step(null); 
        }

        public void AddSpeaker(ISpeaker speaker)
        {
            if( speaker == null )
            {
                Debug.LogError("Speaker is null!");
                return;
            }

            ObjectId speakerId = speaker.GetSpeakerId();
            // A later speaker with the same id replaces the earlier one.
            mSpeakers[speakerId] = speaker;
        }

        public void RemoveSpeaker(ISpeaker speaker)
        {
            if (speaker == null)
            {
                Debug.LogError("Speaker is null!");
                return;
            }

            ObjectId speakerId = speaker.GetSpeakerId();

            if (mSpeakers.ContainsKey( speakerId ))
            {
                mSpeakers.Remove(speakerId);
            }
        }

        public ISpeaker GetSpeaker(ObjectId SpeakerId)
        {
            ISpeaker foundSpeaker = null;

            // An unknown id falls back to the dictionary's first speaker; with no speakers
            // registered, ElementAt(0) throws.
            if (!mSpeakers.TryGetValue(SpeakerId, out foundSpeaker))
            {
                Debug.LogErrorFormat("No speaker registered with this SpeakerId {0}, set a random one", SpeakerId);
                return mSpeakers.ElementAt(0).Value;
            }

            return foundSpeaker;
        }

        /// <summary>
        /// Needs a current dialog. It finds the line whose Id equals the last shown line id and
        /// returns that line's speaker, or null if none matches.
        /// </summary>
        public ISpeaker GetCurrentSpeaker()
        {
            ObjectId lastLine = GetLastLine();
            List<DialogLine> entries = mCurrentDialog.GetEntries();

            for (int i = 0; i < entries.Count; i ++ )
            {
                if( entries[i].Id == lastLine )
                {
                    DialogLine line = entries[i];
                    ISpeaker speaker = GetSpeaker(line.SpeakerId);

                    return speaker;
                }
            }

            return null;
        }

        private void PrepareSaveState()
        {
            // Rebuilt from scratch in map enumeration order, so the list positions line up with
            // RestoreSaveState.
            m_saveState.dialogSaveStateList.Clear();
            foreach( KeyValuePair<ObjectId, Dialog> it in mDialogMap )
            {
                it.Value.PrepareSaveState();
                m_saveState.dialogSaveStateList.Add( it.Value.SaveState );
            }
        }

        /// <summary>
        /// Pairs list entries with dialogs by position; a list shorter than the map makes the
        /// indexer throw.
        /// </summary>
        private void RestoreSaveState()
        {
            int counter = 0;
            foreach (KeyValuePair<ObjectId, Dialog> it in mDialogMap)
            {
                it.Value.SaveState = m_saveState.dialogSaveStateList[counter];
                it.Value.RestoreSaveState();
                ++counter;
            }
        }

        private void OnCheckpointRespawn( ObjectId id )
        {
            RestoreSaveState();
        }

        private void OnCheckpointActivation( ObjectId id )
        {
            PrepareSaveState();
        }
    }
}
