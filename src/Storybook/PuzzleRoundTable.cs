/*
 * Persists the state of a wheel puzzle whose logic lives in a PlayMakerFSM on the same GameObject.
 * Awake registers SaveState for checkpoint and quick-respawn activation and RestoreState for their
 * respawns, then caches the FSM. SaveState reads eleven named FSM variables into a serializable
 * record: four wheel-enable flags, five wheel indices and two solution flags. RestoreState writes
 * those variables back and moves the FSM to its RESTORE state. In Start, when a SavableObject is
 * assigned, the record is fetched from the checkpoint section and applied, unless
 * InitPuzzleRoundTableSaveState ran during that fetch.
 */
using UnityEngine;

namespace Storybook
{
    public class PuzzleRoundTable : MonoBehaviour
    {
        // FSM
        private static string RESTORE_STATE = "RESTORE";


        [UnityEngine.SerializeField]
        private GameEventObserver gameEventObserver;

        [UnityEngine.SerializeField]
        private SavableObject savableObject;

        // FSM variables
        private static string M_ENABLE_WHEEL_B_FSM = "m_enableWheelBFSM";
        private static string M_ENABLE_WHEEL_C_FSM = "m_enableWheelCFSM";
        private static string M_ENABLE_WHEEL_D_FSM = "m_enableWheelDFSM";
        private static string M_ENABLE_WHEEL_E_FSM = "m_enableWheelEFSM";
        private static string M_WHEEL_A_INDEX = "m_wheelAIndex";
        private static string M_WHEEL_B_INDEX = "m_wheelBIndex";
        private static string M_WHEEL_C_INDEX = "m_wheelCIndex";
        private static string M_WHEEL_D_INDEX = "m_wheelDIndex";
        private static string M_WHEEL_E_INDEX = "m_wheelEIndex";
        private static string M_FIRST_SOLUTION_CHECKED = "m_firstSolutionChecked";
        private static string M_SECOND_SOLUTION_CHECKED = "m_secondSolutionChecked";

        // Variables
        //
        private PlayMakerFSM m_FSM;

        /// <summary>
        /// Set only by InitPuzzleRoundTableSaveState and cleared at the end of Start, so it can
        /// suppress the restore made inside Start. After Start it stays false unless that callback
        /// runs again.
        /// </summary>
        private bool m_skipRestoreState = false;

        // Save state
        [System.Serializable]
        private class PuzzleRoundTableSaveState: SavableData
        {
            /// <summary>
            /// Each field has the same name as the FSM variable it mirrors, one field per constant
            /// above.
            /// </summary>
            public bool m_enableWheelBFSM;
            public bool m_enableWheelCFSM;
            public bool m_enableWheelDFSM;
            public bool m_enableWheelEFSM;
            public int m_wheelAIndex;
            public int m_wheelBIndex;
            public int m_wheelCIndex;
            public int m_wheelDIndex;
            public int m_wheelEIndex;
            public bool m_firstSolutionChecked;
            public bool m_secondSolutionChecked;
        }

        /// <summary>
        /// Start replaces this with the instance returned by the save system, and SaveState and
        /// RestoreState use whichever instance is current.
        /// </summary>
        private PuzzleRoundTableSaveState m_puzzleRoundTableSaveState = new PuzzleRoundTableSaveState();

        // MonoBehaviour methods
        //
        private void Awake()
        {
            // Both subscriptions and the FSM lookup happen in Awake, so both are in place before
            // Start triggers the first restore.
            this.gameEventObserver.SetOnCheckpointActivated( this.SaveState );
            this.gameEventObserver.SetOnCheckpointRespawn( this.RestoreState );
            this.gameEventObserver.SetOnQuickRespawnActivated( this.SaveState );
            this.gameEventObserver.SetOnQuickRespawnRespawn( this.RestoreState );

            m_FSM = GetComponent<PlayMakerFSM>();
        }

        private void Start()
        {
            if ( this.savableObject != null )
            {
                StorybookSaveGameDataConfig saveGameDataConfig = (StorybookSaveGameDataConfig) ( SaveSystem.Instance.SaveGameDataConfig );

                // Unlike SceneController, this passes an init callback and SaveMode.SAVE_ALWAYS.
                // The save callback reuses SaveState to pull the current FSM values into the
                // record.
                m_puzzleRoundTableSaveState = this.savableObject.InitAndRetrieveSavableData( m_puzzleRoundTableSaveState,
                                                                                             saveGameDataConfig.GetCheckpointSectionId(),
                                                                                             this.SavePuzzleRoundTableSaveState,
                                                                                             InitPuzzleRoundTableSaveState,
                                                                                             SavableObject.SaveMode.SAVE_ALWAYS
                                                                                           ) as PuzzleRoundTableSaveState;

                RestoreState( null );
            }

            // Cleared after the initial restore attempt so that later respawn restores are not
            // skipped.
            m_skipRestoreState = false;
        }

        private void SaveState( ObjectId respawnerId )
        {
            // Variables are looked up by name on every call. Renaming a variable in the FSM means
            // changing the matching constant, both here and in RestoreState.
            m_puzzleRoundTableSaveState.m_enableWheelBFSM = m_FSM.FsmVariables.GetFsmBool( M_ENABLE_WHEEL_B_FSM ).Value;
            m_puzzleRoundTableSaveState.m_enableWheelCFSM = m_FSM.FsmVariables.GetFsmBool( M_ENABLE_WHEEL_C_FSM ).Value;
            m_puzzleRoundTableSaveState.m_enableWheelDFSM = m_FSM.FsmVariables.GetFsmBool( M_ENABLE_WHEEL_D_FSM ).Value;
            m_puzzleRoundTableSaveState.m_enableWheelEFSM = m_FSM.FsmVariables.GetFsmBool( M_ENABLE_WHEEL_E_FSM ).Value;
            m_puzzleRoundTableSaveState.m_wheelAIndex = m_FSM.FsmVariables.GetFsmInt( M_WHEEL_A_INDEX ).Value;
            m_puzzleRoundTableSaveState.m_wheelBIndex = m_FSM.FsmVariables.GetFsmInt( M_WHEEL_B_INDEX ).Value;
            m_puzzleRoundTableSaveState.m_wheelCIndex = m_FSM.FsmVariables.GetFsmInt( M_WHEEL_C_INDEX ).Value;
            m_puzzleRoundTableSaveState.m_wheelDIndex = m_FSM.FsmVariables.GetFsmInt( M_WHEEL_D_INDEX ).Value;
            m_puzzleRoundTableSaveState.m_wheelEIndex = m_FSM.FsmVariables.GetFsmInt( M_WHEEL_E_INDEX ).Value;
            m_puzzleRoundTableSaveState.m_firstSolutionChecked = m_FSM.FsmVariables.GetFsmBool( M_FIRST_SOLUTION_CHECKED ).Value;
            m_puzzleRoundTableSaveState.m_secondSolutionChecked = m_FSM.FsmVariables.GetFsmBool( M_SECOND_SOLUTION_CHECKED ).Value;
        }

        private void RestoreState( ObjectId respawnerId )
        {
            if ( m_skipRestoreState == false ) {
                m_FSM.FsmVariables.GetFsmBool( M_ENABLE_WHEEL_B_FSM ).Value = m_puzzleRoundTableSaveState.m_enableWheelBFSM;
                m_FSM.FsmVariables.GetFsmBool( M_ENABLE_WHEEL_C_FSM ).Value = m_puzzleRoundTableSaveState.m_enableWheelCFSM;
                m_FSM.FsmVariables.GetFsmBool( M_ENABLE_WHEEL_D_FSM ).Value = m_puzzleRoundTableSaveState.m_enableWheelDFSM;
                m_FSM.FsmVariables.GetFsmBool( M_ENABLE_WHEEL_E_FSM ).Value = m_puzzleRoundTableSaveState.m_enableWheelEFSM;
                m_FSM.FsmVariables.GetFsmInt( M_WHEEL_A_INDEX ).Value = m_puzzleRoundTableSaveState.m_wheelAIndex;
                m_FSM.FsmVariables.GetFsmInt( M_WHEEL_B_INDEX ).Value = m_puzzleRoundTableSaveState.m_wheelBIndex;
                m_FSM.FsmVariables.GetFsmInt( M_WHEEL_C_INDEX ).Value = m_puzzleRoundTableSaveState.m_wheelCIndex;
                m_FSM.FsmVariables.GetFsmInt( M_WHEEL_D_INDEX ).Value = m_puzzleRoundTableSaveState.m_wheelDIndex;
                m_FSM.FsmVariables.GetFsmInt( M_WHEEL_E_INDEX ).Value = m_puzzleRoundTableSaveState.m_wheelEIndex;
                m_FSM.FsmVariables.GetFsmBool( M_FIRST_SOLUTION_CHECKED ).Value = m_puzzleRoundTableSaveState.m_firstSolutionChecked;
                m_FSM.FsmVariables.GetFsmBool( M_SECOND_SOLUTION_CHECKED ).Value = m_puzzleRoundTableSaveState.m_secondSolutionChecked;

                // All variables are written before the state change, so the RESTORE state's
                // actions see the restored values.
                m_FSM.SetState( RESTORE_STATE );
            }
        }

        private void InitPuzzleRoundTableSaveState()
        {
            // Invoked from InitAndRetrieveSavableData inside Start. It makes the restore that
            // follows in Start do nothing, which leaves the FSM's own current variable values
            // untouched.
            m_skipRestoreState = true;
        }

        private void SavePuzzleRoundTableSaveState()
        {
            // Adapts the parameterless save callback to SaveState, which does not read the
            // respawner id.
            this.SaveState( null );
        }
    }
}
