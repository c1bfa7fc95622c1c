/*
 * Holds a single completion flag for a puzzle or area and carries it across respawns. Start takes
 * the PlayMakerFSM on the same GameObject and disables this component if there is none. Otherwise
 * it hooks checkpoint and quick-respawn activation to SaveState and their respawns to
 * RestoreState. SaveState copies the live flag into mSaveState, and RestoreState copies it back
 * and returns the FSM to its start state. When a SavableObject is assigned, the record is fetched
 * from the checkpoint section and applied once at start, and each set of Completed marks that
 * object modified or saved.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Storybook.ConditionalExpression;
using Storybook.Utils;
using TooltipAttribute = UnityEngine.TooltipAttribute;

namespace Storybook.GameEntities
{
    /// <summary>
    /// SceneController keeps the state of the environment. For example: maintains the completion of a puzzle,
    /// even after the player dies (and respawns)
    /// </summary>
    public class SceneController : MonoBehaviour, IRestorableObject
    {
       [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;

        [System.Serializable]
        public class SceneControllerSaveState: SavableData
        {
            /// <summary>
            /// The only persisted value. SaveSceneControllerState writes it and RestoreState reads
            /// it.
            /// </summary>
            public bool completed;
        }

        // FSM
        private PlayMakerFSM mFSM;

        // data
        private bool mCompleted;


        // save state
        private SceneControllerSaveState mSaveState = new SceneControllerSaveState();

        ///! Subscribes to receive the respawn events
        public GameEventObserver gameEventObserver = new GameEventObserver();

        ///! Is Completed?
        public bool Completed
        {
            get { return mCompleted; }
            set
            {
                mCompleted = value;

                // Runs on every assignment, even when the value does not change, so the savable
                // object's flag always matches the latest comparison with the saved record.
                UpdateSaveObjectsState();
            }
        }

        // Methods
        //

        public void Start()
        {
            mFSM = GetComponent<PlayMakerFSM>();

            // Unity objects convert to false when missing. The component disables itself before
            // subscribing, so respawn events never reach RestoreState with a null mFSM.
            if(!mFSM)
            {
                enabled = false;

                return;
            }

            gameEventObserver.SetOnCheckpointActivated(this.SaveState);
            gameEventObserver.SetOnCheckpointRespawn(this.RestoreState);
            gameEventObserver.SetOnQuickRespawnActivated(this.SaveState);
            gameEventObserver.SetOnQuickRespawnRespawn(this.RestoreState);

            mCompleted = false;

            if ( this.savableObject != null )
            {
                StorybookSaveGameDataConfig saveGameDataConfig = (StorybookSaveGameDataConfig) ( SaveSystem.Instance.SaveGameDataConfig );

                mSaveState = this.savableObject.InitAndRetrieveSavableData( mSaveState,
                                                                            saveGameDataConfig.GetCheckpointSectionId(),
                                                                            this.SaveSceneControllerState,
                                                                            null,
                                                                            SavableObject.SaveMode.SAVE_ON_CHANGES
                                                                          ) as SceneControllerSaveState;

                // Applies the retrieved record straight away. RestoreState ignores the respawner
                // id, so null is enough here.
                RestoreState( null );
            }
        }

        public void SaveState( ObjectId respawnerId )
        {
            SaveSceneControllerState();
        }


        public void RestoreState( ObjectId respawnerId )
        {
            // Goes through the property so UpdateSaveObjectsState runs. Because the live value now
            // equals the record, that call marks the savable object saved.
            Completed = mSaveState.completed;

            // Reset the internal FSM to its initial state
            mFSM.Fsm.SetState( mFSM.Fsm.StartState );
        }

        private void SaveSceneControllerState()
        {
            mSaveState.completed = Completed;
        }

        private void UpdateSaveObjectsState()
        {
            // Example: the record holds false. Setting Completed to true marks the object
            // modified, and setting it back to false marks it saved again, so toggling back undoes
            // the pending change.
            if ( mCompleted != mSaveState.completed )
            {
                if ( this.savableObject != null )
                {
                    this.savableObject.SetObjectModified();
                }
            }
            else if ( this.savableObject != null )
            {
                this.savableObject.SetObjectSaved();
            }
        }
    }
}
