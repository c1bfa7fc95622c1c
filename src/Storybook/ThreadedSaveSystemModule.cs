/*
 * Runs the load, save and delete operations of an ISaveSystemModule on thread-pool threads. Each
 * Start method clears its own completed flag on the calling thread and queues a work item. That
 * item copies the arguments into fields under one shared lock and runs the matching procedure. The
 * procedure calls the module, invokes the completion delegate if it is not null, and sets the flag
 * to true. Completion delegates run on the pool thread while the lock is still held.
 */
namespace Storybook
{
    /// <summary>
    /// ThreadedSaveSystemModule is a thread wrapper around a save system module.
    /// </summary>
    public class ThreadedSaveSystemModule
    {
        // Methods
        //
        public ThreadedSaveSystemModule( ISaveSystemModule saveSystemModule )
        {
            m_saveSystemModule = saveSystemModule;
        }

        /// <summary>
        /// Each queued work item sets the paths and message it reads, and operations run one at
        /// a time.
        /// </summary>
        public void StartLoad( LoadCompleted loadCompletedDelegate,
                               string saveGameDir,
                               string slotDir,
                               string filename,
                               SaveGameMessage saveGameMessage
                             )
        {
            // Cleared on the calling thread before the work item is queued. LoadProcedure sets it
            // back to true when it ends.
            m_loadCompleted = false;

            System.Threading.ThreadPool.QueueUserWorkItem( state => {
                // Fields are assigned inside the lock, not before queueing, because another
                // operation may still be reading them until it releases the lock.
                lock ( m_operationLock ) {
                    m_loadCompletedEvent = loadCompletedDelegate;

                    m_saveGameDir = saveGameDir;
                    m_slotDir = slotDir;
                    m_filename = filename;
                    m_saveGameMessage = saveGameMessage;

                    LoadProcedure( state );
                }
            } );
        }

        public void StartSave( SaveCompleted saveCompletedDelegate,
                               string saveGameDir,
                               string slotDir,
                               string filename,
                               byte[] memStreamBuffer,
                               int dataLenght,
                               SaveGameMessage saveGameMessage
                             )
        {
            m_saveCompleted = false;

            System.Threading.ThreadPool.QueueUserWorkItem( state => {
                lock ( m_operationLock ) {
                    m_saveCompletedEvent = saveCompletedDelegate;

                    m_saveGameDir = saveGameDir;
                    m_slotDir = slotDir;
                    m_filename = filename;
                    // The array reference is stored, not copied, so the caller must not change the
                    // buffer before SaveProcedure has run.
                    m_memStreamBuffer = memStreamBuffer;
                    m_dataLenght = dataLenght;
                    m_saveGameMessage = saveGameMessage;

                    SaveProcedure( state );
                }
            } );
        }

        public void StartDeleteSlot( DeleteSlotCompleted deleteSlotCompletedDelegate,
                                     string saveGameDir,
                                     string slotDir,
                                     SaveGameMessage saveGameMessage
                                   )
        {
            m_deleteSlotCompleted = false;

            System.Threading.ThreadPool.QueueUserWorkItem( state => {
                lock ( m_operationLock ) {
                    m_deleteSlotCompletedEvent = deleteSlotCompletedDelegate;

                    m_saveGameDir = saveGameDir;
                    m_slotDir = slotDir;
                    // m_filename keeps whatever an earlier operation left there.
                    // DeleteSlotProcedure does not read it.
                    m_saveGameMessage = saveGameMessage;

                    DeleteSlotProcedure( state );
                }
            } );
        }

        private void LoadProcedure( object unused )
        {
            byte[] loadedData = m_saveSystemModule.LoadSection( m_saveGameDir,
                                                                m_slotDir,
                                                                m_filename,
                                                                m_saveGameMessage
                                                              );

            // The delegate runs with m_operationLock held, so it must not block waiting for
            // another operation on this same instance.
            if ( m_loadCompletedEvent != null ) {
                m_loadCompletedEvent( loadedData,
                                      m_saveGameMessage
                                    );
            }

            // Set only after the delegate has returned.
            m_loadCompleted = true;
        }

        private void SaveProcedure( object unused )
        {
            m_saveSystemModule.SaveSection( m_saveGameDir,
                                            m_slotDir,
                                            m_filename,
                                            m_memStreamBuffer,
                                            m_dataLenght,
                                            m_saveGameMessage
                                          );

            if ( m_saveCompletedEvent != null ) {
                m_saveCompletedEvent( m_saveGameMessage );
            }

            m_saveCompleted = true;
        }

        private void DeleteSlotProcedure( object unused )
        {
            m_saveSystemModule.DeleteSlot( m_saveGameDir,
                                           m_slotDir,
                                           m_saveGameMessage
                                         );

            if ( m_deleteSlotCompletedEvent != null ) {
                m_deleteSlotCompletedEvent( m_saveGameMessage );
            }

            m_deleteSlotCompleted = true;
        }

        // Variables
        //
        private ISaveSystemModule m_saveSystemModule;
        /// <summary>
        /// One lock shared by load, save and delete, so this instance runs at most one operation at
        /// a time.
        /// </summary>
        private readonly object m_operationLock = new object();

        /// <summary>
        /// The flags start true when nothing has been started. Each Start method sets its own flag
        /// to false.
        /// </summary>
        private bool m_saveCompleted = true;
        private bool m_loadCompleted = true;
        private bool m_deleteSlotCompleted = true;

        // Save data
        private SaveGameMessage m_saveGameMessage = null;
        private string m_saveGameDir;
        private string m_slotDir;
        private string m_filename;
        private SaveCompleted m_saveCompletedEvent = null;
        private byte[] m_memStreamBuffer;
        private int m_dataLenght;

        // Load data
        private LoadCompleted m_loadCompletedEvent = null;

        // Delete slot data
        private DeleteSlotCompleted m_deleteSlotCompletedEvent = null;

    }
}
