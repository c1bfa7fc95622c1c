/*
 * Plays one scripted conversation. StartDialog shows the first line, and each Step turns off the
 * current speaker and shows the next line, until the index runs past the sequence and the state
 * becomes Finished. Each line's speaker comes from DialogSystem by SpeakerId. Its balloon is
 * picked from the list passed to Init by matching the speaker's balloon id. When a balloon
 * finishes showing, OnShowCompleted reports through the line-end callback whether the end was
 * reached. Init must run before StartDialog because it supplies the balloons and resets the state
 * to Inactive, and only that state is saved.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Storybook
{
    [Serializable]
    public class Dialog
    {
        [Header("Display Time")]
        public int DisplayTime;

        [Header("Dialog Id")]
        public ObjectId DialogId;

        [SerializeField]
        private List<DialogLine> mSequence = new List<DialogLine>();

        [Serializable]
        public class DialogSaveState
        {
            public DialogState dialogState;
        }

        private DialogSaveState m_saveState = new DialogSaveState();

        public DialogSaveState SaveState
        {
            get
            {
                return m_saveState;
            }

            set
            {
                m_saveState = value;
            }
        }

        public void PrepareSaveState()
        {
            m_saveState.dialogState = mState;
        }

        public void RestoreSaveState()
        {
            mState = m_saveState.dialogState;
        }

        private UnityAction<DialogStatus> mOnLine;
        public void SetOnLineEndCallback(UnityAction<DialogStatus> callback)
        {
            mOnLine = callback;
        }

        /// <summary>
        /// A single ObjectId instance whose id is overwritten for every shown line, so GetLastLine
        /// always hands out this same object.
        /// </summary>
        private ObjectId mLastLineId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        private int mCurrentEntryIndex;

        private ListenerMethod mOnShowCompletedMethod;

        private Balloon mCurrentBaloon;

        private DialogState mState;

        private List<Balloon> mBaloons;

        public Dialog()
        {
            // Built once so the same listener is given to every balloon's Show call.
            mOnShowCompletedMethod = new ListenerMethod(OnShowCompleted);
        }

        public void Init(List<Balloon> baloons)
        {
            mBaloons = baloons;
            mState = DialogState.Inactive;
        }

        /// <summary>
        /// The state is set to Active before the empty check, so an empty sequence leaves the
        /// dialog Active with no balloon shown.
        /// </summary>
        public void StartDialog()
        {
            mCurrentEntryIndex = 0;
            mState = DialogState.Active;

            if( mSequence.Count == 0 )
            {
                Debug.LogError("Sequence Empty!");
                return;
            }

            DoStartBaloon(0);

            mState = DialogState.Active;
        }

        /// <summary>
        /// For three lines, Step moves from index 0 to 1 and from 1 to 2, showing a balloon each
        /// time; the next Step moves from 2 to 3, which equals Count, and marks the dialog
        /// Finished.
        /// </summary>
        public DialogState Step()
        {
            //-----------------------------------------//
            // Finish the current speaker turn
            //-----------------------------------------//
            DialogLine currentLine = mSequence[mCurrentEntryIndex];
            ISpeaker currentSpeaker = DialogSystem.Instance.GetSpeaker(currentLine.SpeakerId);
            currentSpeaker.SetIsSpeaking(false);

            //-----------------------------------------//
            // Start the next speaker turn
            //-----------------------------------------//
            int count = mSequence.Count;

            // The index is raised before the comparison, so it can end equal to Count, which is
            // the value IsLastLine tests for.
            mCurrentEntryIndex ++ ;

            if( mCurrentEntryIndex < count )
            {
                DoStartBaloon(mCurrentEntryIndex);
            }
            else
            {
                mState = DialogState.Finished;
            }

            return mState;
        }

        public List<DialogLine> GetEntries()
        {
            return mSequence;
        }

        private void DoStartBaloon(int index)
        {
            if( index >= mSequence.Count)
            {
                Debug.LogErrorFormat("Requested baloon start with out of range index {0}", index);
                return;
            }

            DialogLine currentLine = mSequence[index];

            if( currentLine == null )
            {
                Debug.LogError("DialogLine null!");
            }

            // Recorded before the balloon lookup, so the line id is updated even when no matching
            // balloon is found below.
            mLastLineId.SetId( mSequence[index].Id );

            ISpeaker speaker = DialogSystem.Instance.GetSpeaker(currentLine.SpeakerId);
            speaker.SetIsSpeaking(true);

            ObjectId baloonId = speaker.GetBaloonId();

            //-----------------------------------------//
            // Gets Speaker Baloon
            //-----------------------------------------//
            mCurrentBaloon = null;

            // Takes the first balloon whose BaloonId equals the speaker's balloon id.
            for( int i = 0; i < mBaloons.Count; i++ )
            {
                if( mBaloons[i].BaloonId == baloonId )
                {
                    mCurrentBaloon = mBaloons[i];
                    break;
                }
            }

            // On a miss the speaker stays flagged as speaking, but nothing is shown, so no
            // show-completed callback arrives for this line.
            if( mCurrentBaloon == null )
            {
                Debug.LogErrorFormat("No Baloon selected! Requested {0}", baloonId);
                return;
            }

            mCurrentBaloon.Configure(currentLine);
            mCurrentBaloon.Show(mOnShowCompletedMethod);
        }

        public DialogState GetState()
        {
            return mState;
        }

        public ObjectId GetLastLine()
        {
            return mLastLineId;
        }

        public bool IsLastLine()
        {
            // While the last of three lines is showing the index is 2, so this stays false until
            // Step raises it to 3.
            return mCurrentEntryIndex == mSequence.Count;
        }

        /// <summary>
        /// Does nothing when no line-end callback was set; otherwise it may switch the state to
        /// Finished before notifying.
        /// </summary>
        private void OnShowCompleted()
        {
            if( mOnLine != null )
            {
                DialogStatus status = default(DialogStatus);
                status.dialogFinished = IsLastLine();

                if( status.dialogFinished)
                {
                    mState = DialogState.Finished;
                }

                mOnLine(status);
            }
        }

        /// <summary>
        /// Returns true only when the current balloon allows skipping, and only then is OnHidden
        /// passed on to the balloon's Hide.
        /// </summary>
        public bool Hide(ListenerMethod OnHidden)
        {
            if( mCurrentBaloon.CanSkip() )
            {
                mCurrentBaloon.Hide(OnHidden);
                return true;
            }

            return false;
        }
    }
}
