/*
 * Maps each save-error situation and each dialog title to an ObjectId, with every default id
 * created for Animator usage. Being serializable, it can be set in the inspector and handed to the
 * error dialogs, which choose one title id and one body text id per prompt.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class ErrorTextID
    {
        [Tooltip("Ex: Cannot save. To continue using the current application, you must delete other data")]
        public ObjectId NoSpaceTextId = new ObjectId("NoSpace", ObjectId.Usage.Animator);
        [Tooltip("Ex: The saved data is corrupted.This saved data will be deleted, and new saved data will be created.")]
        public ObjectId CorruptedAndCreateTextId = new ObjectId("CorruptedAndCreate", ObjectId.Usage.Animator);
        [Tooltip("Ex: The saved data is corrupted. This saved data will be deleted.")]
        public ObjectId CorruptedAndDeleteTextId = new ObjectId("CorruptedAndDelete", ObjectId.Usage.Animator);
        [Tooltip("Ex: The data is corrupted.")]
        public ObjectId CorruptedTextId = new ObjectId("Corrupted", ObjectId.Usage.Animator);
        [Tooltip("Ex: Do you want to delete this saved data?")]
        public ObjectId ConfirmDeleteTextId = new ObjectId("ConfirmDelete", ObjectId.Usage.Animator);

        /// <summary>
        /// The three title ids head the dialogs by operation: save errors use SaveTitleId, load
        /// errors use LoadTitleId and delete errors use DeleteTitleId.
        /// </summary>
        public ObjectId SaveTitleId = new ObjectId("SaveTitleId", ObjectId.Usage.Animator);
        public ObjectId LoadTitleId = new ObjectId("LoadTitleId", ObjectId.Usage.Animator);
        public ObjectId DeleteTitleId = new ObjectId("DeleteTitleId", ObjectId.Usage.Animator);
    }
}
