/*
 * Holds an NPC map element's id together with two places: the room it was found in originally and
 * the library room. UpdateNpcMapElement fills one or the other depending on where the element is
 * seen.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class NpcMapElementLocation
    {
        #region Inspector

        [SerializeField]
        private ObjectId m_elementId = new ObjectId("ElementId", ObjectId.Usage.Animator);

        [SerializeField]
        private MapLocation m_originalLocation = new MapLocation();

        [SerializeField]
        private MapLocation m_libraryLocation = new MapLocation();

        #endregion

        #region Properties

        public ObjectId ElementId
        {
            get
            {
                return m_elementId;
            }

            set
            {
                m_elementId.SetId(value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the stored instance itself, so setting ids through the result changes this
        /// record.
        /// </summary>
        public MapLocation GetOriginalLocation()
        {
            return m_originalLocation;
        }

        public void SetOriginalLocation(ObjectId sceneId, ObjectId roomId)
        {
            m_originalLocation.SceneId = sceneId;
            m_originalLocation.RoomId = roomId;
        }

        public MapLocation GetLibraryLocation()
        {
            return m_libraryLocation;
        }

        public void SetLibraryLocation(ObjectId sceneId, ObjectId roomId)
        {
            m_libraryLocation.SceneId = sceneId;
            m_libraryLocation.RoomId = roomId;
        }

        #endregion
    }
}
