/*
 * Serializable data for one dialog line: its own id plus the ids of its speaker, mood and text.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class DialogLine
    {
        #region Data Members

        public ObjectId Id;

        public ObjectId SpeakerId;

        public ObjectId MoodId;

        public ObjectId TextId;

        #endregion
    }
}
