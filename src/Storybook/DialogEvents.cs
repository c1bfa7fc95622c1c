/*
 * Wraps two parameterised events. The constructors fill a reusable EventParameters with fixed
 * entries, the setters overwrite those entries by list position, and the send methods invoke the
 * inner event with that same parameter object. The order of the Add calls therefore defines which
 * index each setter writes.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class DialogEvent
    {
        //---------------------------------------------------------------------------//
        // Send the current line id as event and parameter, in case something needs
        // Reference this event
        //---------------------------------------------------------------------------//
        public static ObjectId DIALOG_ID_PARAM = new ObjectId("DialogId", ObjectId.Usage.Animator);
        public static ObjectId LINE_ID_PARAM = new ObjectId("LineId", ObjectId.Usage.Animator);
        public static ObjectId DIALOG_FINISHED_PARAM = new ObjectId("Finished", ObjectId.Usage.Animator);

        public EventWithParameters InnerEvent;

        /// <summary>
        /// Reused for every send, so a value keeps its last setting until a setter overwrites it.
        /// </summary>
        private EventParameters m_parameters = new EventParameters();

        #region Parameter Access

        /// <summary>
        /// Order matters: object-id slot 0 is the dialog id, slot 1 is the line id, and bool slot 0
        /// is the finished flag.
        /// </summary>
        public DialogEvent()
        {
            EventObjectIdParameter dialogIdEvent = new EventObjectIdParameter();
            dialogIdEvent.parameterId.SetId(DIALOG_ID_PARAM);
            m_parameters.objectIdParameterList.Add( dialogIdEvent );

            EventObjectIdParameter lineIdEvent = new EventObjectIdParameter();
            lineIdEvent.parameterId.SetId(LINE_ID_PARAM);
            m_parameters.objectIdParameterList.Add( lineIdEvent );

            EventBoolParameter finishedEvent = new EventBoolParameter();
            finishedEvent.parameterId.SetId(DIALOG_FINISHED_PARAM);
            m_parameters.boolParameterList.Add( finishedEvent );
        }

        public void SetDialogId( ObjectId dialogId )
        {
            // Replaces the id inside the slot's existing ObjectId rather than storing the passed
            // object.
            m_parameters.objectIdParameterList[0].value.SetId( dialogId );
        }

        public void SetLineId( ObjectId lineId )
        {
            m_parameters.objectIdParameterList[1].value.SetId( lineId );
        }

        public void SetFinished( bool finished )
        {
            m_parameters.boolParameterList[0].value = finished;
        }

        #endregion


        public void SendLineEvent()
        {
            // With no InnerEvent assigned, sending does nothing.
            if( InnerEvent != null )
            {
                InnerEvent.Invoke(m_parameters);
            }
        }
    }

    //------------------------------------------------------------------------//
    //------------------------------------------------------------------------//

    [Serializable]
    public class DialogSystemEvent
    {
        //---------------------------------------------------------------------------//
        // Send the current line id as event and parameter, in case something needs
        // Reference this event
        //---------------------------------------------------------------------------//
        public static ObjectId LINE_ID_PARAM = new ObjectId("LineId", ObjectId.Usage.Animator);
        public static ObjectId DIALOG_OVER_PARAM = new ObjectId("DialogOver", ObjectId.Usage.Animator);

        public EventWithParameters dialogEvent;

        private EventParameters m_parameters = new EventParameters();

        #region Parameter Access

        /// <summary>
        /// Object-id slot 0 holds the line id and slot 1 holds the dialog-over id; the setters
        /// below depend on this order.
        /// </summary>
        public DialogSystemEvent()
        {
            EventObjectIdParameter lineIdEvent = new EventObjectIdParameter();
            lineIdEvent.parameterId.SetId( LINE_ID_PARAM );
            m_parameters.objectIdParameterList.Add( lineIdEvent );


            EventObjectIdParameter dialogOver = new EventObjectIdParameter();
            dialogOver.parameterId.SetId( DIALOG_OVER_PARAM );
            m_parameters.objectIdParameterList.Add( dialogOver );
        }

        public void SetLineId( ObjectId lineId )
        {
            m_parameters.objectIdParameterList[0].value.SetId( lineId );
        }

        /// <summary>
        /// Stores a dialog id in the second slot, the one whose parameter id is DialogOver.
        /// </summary>
        public void SetDialogOver( ObjectId dialogId )
        {
            m_parameters.objectIdParameterList[1].value.SetId( dialogId );
        }

        #endregion


        public void SendDialogEvent()
        {
            // With no dialogEvent assigned, sending does nothing.
            if( dialogEvent != null )
            {
                dialogEvent.Invoke( m_parameters );
            }
        }
    }
}
