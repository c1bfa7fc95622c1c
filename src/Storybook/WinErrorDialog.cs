/*
 * Presents save errors in a shared DialogUI and carries out the chosen recovery through
 * SaveErrorDialog. Each public method records a pending Procedure, then shows a title and text. If
 * no dialog UI exists, the recovery runs at once. Listeners are added on every show and removed in
 * both confirm and cancel, so they do not stack. Confirming runs the pending recovery. A corrupted
 * delete first asks a second question. Cancelling shows the same prompt again, so the player must
 * eventually confirm.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    public class WinErrorDialog : IErroDialog
    {
        /// <summary>
        /// Remembers which prompt is on screen so the shared confirm and cancel handlers know what
        /// to do.
        /// </summary>
        enum Procedure
        {
            NONE = 0,
            NO_SPACE_ON_SAVE = 1,
            CORRUPTED_ON_SAVE = 2,
            CORRUPTED_ON_LOAD = 3,
            CORRUPTED_ON_DELETE_WARNING = 4,
            CORRUPTED_ON_DELETE_CONFIRM = 5
        }

        SaveErrorDialog m_saveErrorDialog;
        ErrorTextID m_errorTextId;
        DialogUI m_systemDialog;
        WinErrorDialog.Procedure m_pendingProcedure = WinErrorDialog.Procedure.NONE;

        public WinErrorDialog(SaveErrorDialog saveErrorDialog, DialogUI systemDialog, ErrorTextID errorTextId)
        {
            m_saveErrorDialog = saveErrorDialog;
            m_systemDialog = systemDialog;
            m_errorTextId = errorTextId;
        }

        public void NoSpaceErrorDialog(int requiredBlock)
        {
            m_pendingProcedure = Procedure.NO_SPACE_ON_SAVE;
            // When no dialog is shown, the save is retried at once.
            if (!ShowErrorDialog(m_errorTextId.SaveTitleId, m_errorTextId.NoSpaceTextId))
            {
                // if system dialog isn't available proceed to save on the existing slot
                m_saveErrorDialog.NoSpaceOnSaveProcedure();
            }
        }

        public void CorruptedOnSaveErrorDialog()
        {
            m_pendingProcedure = Procedure.CORRUPTED_ON_SAVE;
            if (!ShowErrorDialog(m_errorTextId.SaveTitleId, m_errorTextId.CorruptedAndCreateTextId))
            {
                // if system dialog isn't available proceed to save file
                m_saveErrorDialog.CorruptedOnSaveProcedure();
            }
        }

        public void CorruptedOnLoadErrorDialog()
        {
            m_pendingProcedure = Procedure.CORRUPTED_ON_LOAD;
            if (!ShowErrorDialog(m_errorTextId.LoadTitleId, m_errorTextId.CorruptedAndDeleteTextId))
            {
                // if system dialog isn't available proceed to delete all existing slot
                m_saveErrorDialog.CorruptedOnLoadProcedure();
            }
        }

        public void CorruptedOnDeleteErrorDialog()
        {
            m_pendingProcedure = Procedure.CORRUPTED_ON_DELETE_WARNING;
            if (!ShowErrorDialog(m_errorTextId.DeleteTitleId, m_errorTextId.CorruptedTextId))
            {
                // if system dialog isn't available proceed to delete all the existing slot
                m_saveErrorDialog.CorruptedOnDeleteProcedure();
            }
        }

        /// <summary>
        /// Second step of the delete flow. It is reached only from OnConfirmed after a dialog has
        /// been shown, so the return value of ShowErrorDialog is not checked.
        /// </summary>
        private void CorruptedOnDeleteConfirmErrorDialog()
        {
            m_pendingProcedure = Procedure.CORRUPTED_ON_DELETE_CONFIRM;
            ShowErrorDialog(m_errorTextId.DeleteTitleId, m_errorTextId.ConfirmDeleteTextId);
        }

        private void OnConfirmed()
        {
            RemoveListeners();
            // The pending value is captured and cleared before dispatch. The branches may open a
            // new prompt that sets its own pending value, and clearing afterwards would wipe it.
            Procedure pendingProcedure = m_pendingProcedure;
            m_pendingProcedure = WinErrorDialog.Procedure.NONE;

            switch (pendingProcedure)
            {
                case Procedure.NO_SPACE_ON_SAVE:
                    m_saveErrorDialog.NoSpaceOnSaveProcedure();
                    break;

                case Procedure.CORRUPTED_ON_DELETE_WARNING:
                    // Confirming the corruption warning does not delete yet; it opens the delete
                    // confirmation prompt.
                    CorruptedOnDeleteConfirmErrorDialog();
                    break;

                case Procedure.CORRUPTED_ON_DELETE_CONFIRM:
                    m_saveErrorDialog.CorruptedOnDeleteProcedure();
                    break;

                case Procedure.CORRUPTED_ON_LOAD:
                    m_saveErrorDialog.CorruptedOnLoadProcedure();
                    break;

                case Procedure.CORRUPTED_ON_SAVE:
                    m_saveErrorDialog.CorruptedOnSaveProcedure();
                    break;
            }
        }

        private void OnCancelled()
        {
            RemoveListeners();
            Procedure pendingProcedure = m_pendingProcedure;
            m_pendingProcedure = WinErrorDialog.Procedure.NONE;

            switch (pendingProcedure)
            {
                case Procedure.NO_SPACE_ON_SAVE:
                    // Cancelling reopens the same prompt, so the only way out is to confirm; the
                    // argument has no effect on the prompt.
                    NoSpaceErrorDialog(-1);
                    break;

                case Procedure.CORRUPTED_ON_DELETE_WARNING:
                    CorruptedOnDeleteErrorDialog();
                    break;

                case Procedure.CORRUPTED_ON_DELETE_CONFIRM:
                    CorruptedOnDeleteConfirmErrorDialog();
                    break;

                case Procedure.CORRUPTED_ON_LOAD:
                    CorruptedOnLoadErrorDialog();
                    break;

                case Procedure.CORRUPTED_ON_SAVE:
                    CorruptedOnSaveErrorDialog();
                    break;
            }
        }

        /// <summary>
        /// Returns false without touching listeners when there is no dialog UI, which tells the
        /// callers to run the recovery directly.
        /// </summary>
        private bool ShowErrorDialog(ObjectId titleId, ObjectId textId)
        {
            if (m_systemDialog != null)
            {
                AddListeners();
                m_systemDialog.SetTitle(titleId);
                m_systemDialog.SetText(textId);
                m_systemDialog.Show();
                return true;
            }
            return false;
        }

        private void DismissErrorDialog()
        {
            if (null != m_systemDialog)
            {
                RemoveListeners();
            }
        }

        private void AddListeners()
        {
            m_systemDialog.OnConfirmedEvent.AddListener(OnConfirmed);
            m_systemDialog.OnCancelledEvent.AddListener(OnCancelled);
        }
        private void RemoveListeners()
        {
            m_systemDialog.OnConfirmedEvent.RemoveListener(OnConfirmed);
            m_systemDialog.OnCancelledEvent.RemoveListener(OnCancelled);
        }

    }
}
