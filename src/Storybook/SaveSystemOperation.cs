/*
 * Plain record of one save-system request: its type, target slot and section, the message object
 * for results, and any loaded bytes. SetOperationPending fills in the request and marks it
 * pending. SetOperationCompleted raises the completed flag, and ResetOperation returns the record
 * to NONE with its references cleared.
 */
using UnityEngine;

namespace Storybook
{
    public class SaveSystemOperation
    {
        public enum TYPE
        {
            NONE,
            SAVE_SECTION,
            LOAD_SECTION,
            DELETE_SLOT
        }

        // Other variables
        //
        private TYPE m_operationType = TYPE.NONE;
        private bool m_operationPending = false;
        private bool m_operationCompleted = false;
        private SaveGameMessage m_saveGameMessage = null;
        private ObjectId m_slotId = null;
        private ObjectId m_sectionId = null;
        private byte[] m_loadedData = null;

        // Constructor
        //
        public SaveSystemOperation()
        {
        }

        // Properties
        //
        public TYPE OperationType
        {
            set
            {
                m_operationType = value;
            }
            get
            {
                return ( m_operationType );
            }
        }

        public bool IsPending
        {
            get
            {
                return ( m_operationPending );
            }
        }

        public bool IsCompleted
        {
            get
            {
                // Completion counts only while an operation is pending. After ResetOperation, or
                // before any SetOperationPending, this is false even if SetOperationCompleted was
                // called.
                return ( m_operationPending && m_operationCompleted );
            }
        }

        public ObjectId SlotId
        {
            get
            {
                return ( m_slotId );
            }
        }

        public ObjectId SectionId
        {
            get
            {
                return ( m_sectionId );
            }
        }

        public SaveGameMessage SaveGameMessage
        {
            get
            {
                return ( m_saveGameMessage );
            }
        }

        // Methods
        //
        public void ResetOperation()
        {
            // LoadedData is not cleared here, so bytes from an earlier load stay readable after a
            // reset until they are overwritten.
            m_operationType = TYPE.NONE;
            m_operationPending = false;
            m_operationCompleted = false;
            m_slotId = null;
            m_sectionId = null;
            m_saveGameMessage = null;
        }

        public void SetOperationPending( TYPE operationType,
                                         ObjectId slotId,
                                         ObjectId sectionId,
                                         SaveGameMessage saveGameMessage
                                       )
        {
            m_operationType = operationType;
            m_slotId = slotId;
            m_sectionId = sectionId;

            m_operationPending = true;
            // Clears any earlier completion, so a reused instance starts as pending and not
            // completed.
            m_operationCompleted = false;

            m_saveGameMessage = saveGameMessage;
        }

        public void SetOperationCompleted()
        {
            m_operationCompleted = true;
        }

        public byte[] LoadedData
        {
            set
            {
                m_loadedData = value;
            }
            get
            {
                return ( m_loadedData );
            }
        }
    }
}
