/*
 * Keeps the point where the formation should start when a level or save slot loads: a scene name,
 * a 2D position and a checkpoint id, all held in one shared m_startPointData. Awake registers the
 * single instance and seeds that data from this object's transform. In play mode it then hands the
 * data to savableObject and keeps whatever object comes back. Start subscribes to checkpoint
 * activation, portal and slot-load events, and each handler overwrites the shared data in place.
 * GetStartPosition prefers the portal system's active destination over the stored point, and
 * OnDestroy unsubscribes only when this component is the registered instance.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;


namespace Storybook
{
    /// <summary>
    /// Save the position (and the checkpoint) of the begin of the level/slot and the formation used
    /// </summary>
    [ExecuteInEditMode]
    public class FormationStartPointSystem : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Both Awake (InitAndRetrieveSavableData) and OnSlotLoadEvent (RetrieveSavableData)
        /// replace m_startPointData with the object this returns.
        /// </summary>
        [Tooltip("Object used to save on disk the last checkpoint reached")]
        public SavableObject savableObject;

        /// <summary>
        /// Start registers OnCheckpointActivated on it in play mode, so it must be assigned before
        /// Start runs in play mode.
        /// </summary>
        [Tooltip("Checkpoint and quick respawn observer")]
        public GameEventObserver gameEventObserver;

        /// <summary>
        /// In play mode a non-empty value becomes the default sceneName; an empty one falls back to
        /// the scene that contains this GameObject.
        /// </summary>
        [Tooltip("Name of the first scene to load if saveslot is empty")]
        public string firstLevelName;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, but only by the component that is currently
        /// registered.
        /// </summary>
        private static FormationStartPointSystem s_instance;
        /// <summary>
        /// Kept in a field so OnDestroy unsubscribes the same listener object that Start
        /// subscribed.
        /// </summary>
        private ListenerMethod<ObjectId, SaveGameMessage> m_onSlotLoadMethod;

        /// <summary>
        /// Only x and y are serialized, so z is dropped: setting StartPosition to (3, 5, 2) reads
        /// back as (3, 5, 0).
        /// </summary>
        [Serializable]
        public class StartPointData : SavableData
        {
            public string sceneName;

            [SerializeField]
            private float m_x;

            [SerializeField]
            private float m_y;

            /// <summary>
            /// Scratch vector that the getter rebuilds from m_x and m_y on every read.
            /// </summary>
            [NonSerialized]
            private Vector3 m_startPosition;

            /// <summary>
            /// Invalid after Awake and after any portal event; only OnCheckpointActivated gives it
            /// a real id.
            /// </summary>
            public ObjectId checkpointID = new ObjectId(string.Empty, ObjectId.Usage.Animator);

            public Vector3 StartPosition
            {
                get
                {
                    m_startPosition.Set(m_x, m_y, 0.0f);
                    return m_startPosition;
                }

                set
                {
                    m_startPosition = value;
                    m_x = m_startPosition.x;
                    m_y = m_startPosition.y;

                }
            }
        }

        /// <summary>
        /// This default instance is replaced in Awake, in play mode, by the data that savableObject
        /// returns.
        /// </summary>
        private StartPointData m_startPointData = new StartPointData();
        #endregion
        #region Properties
        public static FormationStartPointSystem Instance { get { return s_instance; } }
        #endregion
        #region Public

        public Vector3 GetStartPosition()
        {
            // First checks if we have an active portal
            // We use this data rather than rely on saved data or default start point
            // because we can emit the event before the save system has saved the data
            PortalSystem portalSystem = PortalSystem.Instance;
            PortalLocationInfo portalLocationInfo = null;
            if (portalSystem != null)
            {
                portalLocationInfo = portalSystem.GetActiveDestination();
            }

            if (portalLocationInfo != null)
            {
                return portalLocationInfo.position;
            }

            return m_startPointData.StartPosition;
        }

        public string GetStartScene()
        {
            return m_startPointData.sceneName;
        }

        public ObjectId GetCheckpointId()
        {
            return m_startPointData.checkpointID;
        }

        #endregion

        #region MonoBehaviour
        /// <summary>
        /// A second instance destroys its own component and throws, so the rest of its Awake never
        /// runs and the first instance stays registered.
        /// </summary>
        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(this);
                throw new Exception("An instance of this singleton already exists.");
            }
            else
            {
                s_instance = this;
            }

            // Default value used in case the savable does not have valid data or in editor mode
            m_startPointData.StartPosition = this.transform.position;
            // An invalid id means there is no checkpoint to respawn at, so only the stored
            // position is meaningful.
            m_startPointData.checkpointID.SetInvalid();

            // Under ExecuteInEditMode, Awake also runs in the editor, where only the transform
            // default is set and the save system is never touched.
            if (Application.isPlaying)
            {
                // in build the start point has to be loaded
                if (firstLevelName.Length > 0)
                {
                    m_startPointData.sceneName = firstLevelName;
                }
                else
                {
                    m_startPointData.sceneName = this.gameObject.scene.name;
                }

                // The save config must be a StorybookSaveGameDataConfig, because the as-cast
                // yields null otherwise and the next line dereferences it.
                StorybookSaveGameDataConfig saveGameConfig =  SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                {

                    ObjectId checkpointSectionId = saveGameConfig.GetCheckpointSectionId();
                    // The seeded data is passed in as the default, and the returned object is
                    // stored under the checkpoint section with SAVE_ALWAYS.
                    m_startPointData = savableObject.InitAndRetrieveSavableData(m_startPointData  , checkpointSectionId , null , null ,  SavableObject.SaveMode.SAVE_ALWAYS ) as StartPointData;
                }
            }
        }

        /// <summary>
        /// The portal subscriptions are skipped when PortalSystem.Instance is null at this point,
        /// but the save system must exist.
        /// </summary>
        void Start()
        {
            if (Application.isPlaying)
            {
                gameEventObserver.SetOnCheckpointActivated(OnCheckpointActivated);

                PortalSystem portalSystem = PortalSystem.Instance;
                if (portalSystem != null)
                {
                    portalSystem.SubscribeToPortalUsedEvent(OnPortalUsed);
                    portalSystem.SubscribeToPortalActivated(OnPortalActivated);
                }

                m_onSlotLoadMethod = new ListenerMethod<ObjectId, SaveGameMessage>(OnSlotLoadEvent);
                SaveSystem.Instance.SubscribeToSlotLoadEvent(m_onSlotLoadMethod);
            }

        }

        /// <summary>
        /// The portal unsubscriptions are nested under the save-system null check, so when the save
        /// system is already gone no listener is removed.
        /// </summary>
        void OnDestroy()
        {
            if (s_instance == this)
            {
                SaveSystem saveSystem = SaveSystem.Instance;

                if (Application.isPlaying)
                {
                    if (saveSystem != null)
                    {
                        PortalSystem portalSystem = PortalSystem.Instance;

                        if (portalSystem != null)
                        {
                            portalSystem.UnsubscribeFromPortalUsedEvent(OnPortalUsed);
                            portalSystem.UnsubscribeFromPortalActivated(OnPortalActivated);
                        }

                        saveSystem.UnsubscribeFromSlotLoadEvent(m_onSlotLoadMethod);
                    }
                }

                s_instance = null;
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Both arguments are ignored; the handler simply reloads whatever savableObject now holds
        /// for the loaded slot.
        /// </summary>
        private void OnSlotLoadEvent(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            m_startPointData = savableObject.RetrieveSavableData(null) as StartPointData;
        }

        /// <summary>
        /// Records the activated portal's own location, looked up by type and id, as the new start
        /// point.
        /// </summary>
        void OnPortalActivated( ObjectId portalType , ObjectId locationId)
        {
            PortalSystem portalSystem   = PortalSystem.Instance;
            PortalLocationInfo locationInfo   = portalSystem.GetPortalLocation(portalType , locationId);

            StorePortalLocation(locationInfo.position);
        }

        /// <summary>
        /// Uses the portal system's active destination rather than locationId.
        /// </summary>
        void OnPortalUsed( ObjectId portalType , ObjectId locationId)
        {
            PortalSystem portalSystem       = PortalSystem.Instance;
            PortalLocationInfo locationInfo = portalSystem.GetActiveDestination();

            StorePortalLocation(locationInfo.position);
        }

        /// <summary>
        /// The scene is always the one that holds this component.
        /// </summary>
        void StorePortalLocation(Vector3 portalPosition)
        {
            m_startPointData.sceneName          = this.gameObject.scene.name;
            m_startPointData.StartPosition      = portalPosition;
            // the checkpoin ID is invalid because every character will respawn in the portal position
            m_startPointData.checkpointID.SetInvalid();
        }
        /// <summary>
        /// The position comes from the checkpoint system's active respawn point rather than from
        /// respawnerId; respawnerId is only stored as the checkpoint id.
        /// </summary>
        void OnCheckpointActivated(ObjectId respawnerId)
        {
            MainRespawnSystem respawn = MainRespawnSystem.Instance;
            CheckpointSystem checkpointSystem = respawn.CheckpointSystem;

            m_startPointData.sceneName              = this.gameObject.scene.name;
            m_startPointData.StartPosition          = checkpointSystem.GetActiveRespawnPoint().transform.position;
            m_startPointData.checkpointID.SetId(respawnerId);
        }

        #endregion
    }
}
