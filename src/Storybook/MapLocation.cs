/*
 * A scene id and room id pair naming where a map element sits; a new instance starts with both ids
 * invalid and counts as valid only once both are set.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class MapLocation
    {
        #region Inspector

        [SerializeField]
        private ObjectId m_sceneId = new ObjectId("SceneId", ObjectId.Usage.Animator);

        [SerializeField]
        private ObjectId m_roomId = new ObjectId("RoomId", ObjectId.Usage.Animator);

        #endregion

        #region Constructors

        public MapLocation()
        {
            m_sceneId.SetInvalid();
            m_roomId.SetInvalid();
        }

        #endregion

        #region Properties

        public bool IsValid
        {
            get
            {
                return !m_sceneId.IsInvalid() && !m_roomId.IsInvalid();
            }
        }

        public ObjectId SceneId
        {
            get
            {
                return m_sceneId;
            }
            set
            {
                // The setter passes the value to SetId on the stored id instead of replacing the
                // field, so the stored id object stays the same.
                m_sceneId.SetId(value);
            }
        }

        public ObjectId RoomId
        {
            get
            {
                return m_roomId;
            }
            set
            {
                m_roomId.SetId(value);
            }
        }

        #endregion
    }
}
