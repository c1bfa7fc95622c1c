/*
 * Receives save, load and delete failures from the SaveSystem and hands them to a Windows-style
 * dialog, which asks the player before recovering. The constructor subscribes three listeners.
 * Each handler records the failing slot, then picks a dialog from the message's result code; other
 * result codes are ignored. Once the player confirms, or no dialog UI exists, the dialog calls
 * back into the public procedures here. These retry the save of the recorded slot, wipe all slots,
 * or both.
 */
namespace Storybook
{
    public class SaveErrorDialog
    {
        IErroDialog m_platformErrorDialog;
        ListenerMethod<ObjectId, SaveGameMessage> m_onSlotSaveErrorListener;
        ListenerMethod<ObjectId, SaveGameMessage> m_onSlotLoadErrorListener;
        ListenerMethod<ObjectId, SaveGameMessage> m_onSlotDeleteErrorListener;
        /// <summary>
        /// Overwritten by every save, load or delete error handler, so the save procedures always
        /// act on the last slot that reported a failure.
        /// </summary>
        ObjectId m_slotIdWithError;

        public SaveErrorDialog(DialogUI gameSystemDialog, ErrorTextID errorTextId)
        {
            m_platformErrorDialog = new WinErrorDialog(this, gameSystemDialog, errorTextId);
            m_onSlotSaveErrorListener = new ListenerMethod<ObjectId, SaveGameMessage>(OnSlotSaveError);
            m_onSlotLoadErrorListener = new ListenerMethod<ObjectId, SaveGameMessage>(OnSlotLoadError);
            m_onSlotDeleteErrorListener = new ListenerMethod<ObjectId, SaveGameMessage>(OnSlotDeleteError);

            SaveSystem.Instance.SubscribeToSaveSlotErrorEvent(m_onSlotSaveErrorListener);
            SaveSystem.Instance.SubscribeToLoadSlotErrorEvent(m_onSlotLoadErrorListener);
            SaveSystem.Instance.SubscribeToSlotDeletedErrorEvent(m_onSlotDeleteErrorListener);
        }

        public void CorruptedOnSaveProcedure()
        {
            SaveSystem.Instance.DeleteAllSlots(null);
            // After every slot is deleted, the slot that failed is saved again asynchronously.
            SaveSystem.Instance.SaveSlot(m_slotIdWithError, null, SaveSystem.OperationMode.ASYNC);
        }

        public void NoSpaceOnSaveProcedure()
        {
            SaveSystem.Instance.SaveSlot(m_slotIdWithError, null, SaveSystem.OperationMode.ASYNC);
        }

        public void CorruptedOnLoadProcedure()
        {
            SaveSystem.Instance.DeleteAllSlots(null);
        }

        public void CorruptedOnDeleteProcedure()
        {
            SaveSystem.Instance.DeleteAllSlots(null);
        }

        void OnSlotSaveError(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            m_slotIdWithError = slotId;
            SaveResultCode result = saveGameMessage.GetResultCode();
            switch (result)
            {
                case SaveResultCode.CORRUPTED:
                    m_platformErrorDialog.CorruptedOnSaveErrorDialog();
                    break;

                case SaveResultCode.NO_SPACE:
                    // The message's OptionalValue is passed as the dialog's requiredBlock
                    // argument.
                    m_platformErrorDialog.NoSpaceErrorDialog(saveGameMessage.OptionalValue);
                    break;

                default:
                    break;
            }
        }
        void OnSlotLoadError(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            m_slotIdWithError = slotId; SaveResultCode result = saveGameMessage.GetResultCode();
            switch (result)
            {
                case SaveResultCode.CORRUPTED:
                    m_platformErrorDialog.CorruptedOnLoadErrorDialog();
                    break;

                default:
                    break;
            }
        }

        void OnSlotDeleteError(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            m_slotIdWithError = slotId; SaveResultCode result = saveGameMessage.GetResultCode();
            switch (result)
            {
                case SaveResultCode.CORRUPTED:
                    m_platformErrorDialog.CorruptedOnDeleteErrorDialog();
                    break;

                default:
                    break;
            }
        }

    }
}
