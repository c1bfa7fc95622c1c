/*
 * Keeps one persistent instance that holds, for each portal type, a list of destination locations
 * with locked and last-used flags, and lets other code unlock locations, look them up and mark a
 * trip through a portal as started and finished. ActivatePortalDestination marks the start
 * location as last used and remembers the destination until DeactivatePortalDestination reports it
 * to portal-used subscribers and clears it. On Start the inspector flags are cached, then save
 * data is loaded and copied onto the locations as flat lists that walk every type and then every
 * location in order. A load of the current gameplay slot reapplies those lists, and on game exit
 * the cached initial flags are written back to both the locations and the save data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Storybook
{
    //--------------------------------------------------------------------------
    // PortalSystem
    //--------------------------------------------------------------------------
    /// <summary>
    /// Class used to manage the portal system
    /// </summary>
    public class PortalSystem : MonoBehaviour
    {
        /// <summary>
        /// Each entry pairs a portal type id with its location list; lookups take the first entry
        /// whose id matches, so a later entry with the same type id is never reached.
        /// </summary>
        [Tooltip("List of portal type and associated location")]
        public List<PortalTypeLocation> portalTypeLocationList;
        [Tooltip("Object used to save on disk the list of locations unlocked")]
        public SavableObject savableObject;
        
        #region isntance        
        /// <summary>
        /// Set by the first instance to run Awake and reset to null when that instance is
        /// destroyed.
        /// </summary>
        public static PortalSystem Instance { get { return s_instance; } }
        private static PortalSystem s_instance = null;
        #endregion


        /// <summary>
        /// Raised by DeactivatePortalDestination with the destination location, while
        /// OnPortalActivated is raised by ActivatePortalDestination with the start location.
        /// </summary>
        public delegate void OnPortalUsedEvent(ObjectId portalType, ObjectId locationId);
        public delegate void OnPortalActivated(ObjectId portalType, ObjectId locationId);

        #region public methods        
        /// <summary>
        /// Only the runtime flag changes; the save data picks it up when
        /// PreparePortalSystemSaveData copies the flags at save time. Unknown type or location ids
        /// are ignored.
        /// </summary>
        public void UnlockPortalLocation(ObjectId portalTypeId, ObjectId locationId)
        {
            PortalLocationInfo portalLocationInfo = GetPortalLocation(portalTypeId, locationId);
            if (portalLocationInfo != null)
            {
                portalLocationInfo.locked = false;
            }
        }

        /// <summary>
        /// SetLastUsed runs first so the start location becomes the only last-used entry of this
        /// type, then the type and destination are kept for DeactivatePortalDestination. If the
        /// destination id is not found, the stored destination is null and the later deactivation
        /// raises no portal-used event.
        /// </summary>
        public void ActivatePortalDestination(ObjectId portalTypeId, ObjectId startLocationId, ObjectId destinationLocationId)
        {
            SetLastUsed(portalTypeId, startLocationId);
            m_activePortalType.SetId(portalTypeId);
            m_activeDestination = GetPortalLocation(portalTypeId, destinationLocationId);
            if (m_onPortalActivatedEvent != null)
            {
                m_onPortalActivatedEvent(portalTypeId, startLocationId);
            }
        }

        public void DeactivatePortalDestination()
        {
            // The used event fires only when a destination was stored by
            // ActivatePortalDestination, so a second call in a row reports nothing.
            if (m_activeDestination != null && m_onPortalUsedEvent!=null)
            {
                m_onPortalUsedEvent(m_activePortalType, m_activeDestination.locationId);
            }

            // Reset only after raising the event so subscribers still see the active type and
            // destination.
            m_activePortalType.SetInvalid();
            m_activeDestination = null;
        }

        /// <summary>
        /// Null when no activation is pending or the last activation named an unknown destination.
        /// </summary>
        public PortalLocationInfo GetActiveDestination()
        {
            return m_activeDestination;
        }

        /// <summary>
        /// Returns the first location of the type flagged as last used. When none is flagged the
        /// loop runs to the end and the last location is returned, e.g. locations A, B, C with no
        /// flag give C; an empty list gives null.
        /// </summary>
        public PortalLocationInfo GetLastUsedLocation(ObjectId portalTypeId)
        {
            PortalLocationInfo lastUsedPortalLocationInfo = null;

            List<PortalLocationInfo> portalLocationList = GetPortalLocationList(portalTypeId);
            for (int i = 0; i < portalLocationList.Count; i++)
            {
                lastUsedPortalLocationInfo = portalLocationList[i];
                if (lastUsedPortalLocationInfo.lastUsed)
                {
                    break;
                }
            }
       
            return lastUsedPortalLocationInfo;
        }

        /// <summary>
        /// Returns the list object held by the matching entry, so changing its elements changes
        /// this system's state; null when no entry has the type id.
        /// </summary>
        public List<PortalLocationInfo> GetPortalLocationList(ObjectId portalTypeId)
        {
            List<PortalLocationInfo> portalLocationList = null;
            for (int i=0; i<portalTypeLocationList.Count; i++)
            {
                PortalTypeLocation portalTypeLocation = portalTypeLocationList[i];
                if (portalTypeLocation.portalTypeId == portalTypeId)
                {
                    portalLocationList = portalTypeLocation.portalLocationList;
                    break;
                }
            }
           return portalLocationList;
        }

        /// <summary>
        /// Null when either the type or the location id is not found; with repeated location ids
        /// the first one wins.
        /// </summary>
        public PortalLocationInfo GetPortalLocation(ObjectId portalTypeId, ObjectId locationId)
        {
            PortalLocationInfo foundLocation = null;

            List<PortalLocationInfo> portalLocationList = GetPortalLocationList(portalTypeId);
            if (portalLocationList!=null)
            {
                for (int i = 0; i < portalLocationList.Count; i++)
                {
                    PortalLocationInfo portalLocationInfo = portalLocationList[i];
                    if (portalLocationInfo.locationId == locationId)
                    {
                        foundLocation = portalLocationInfo;
                        break;
                    }
                }
            }

            return foundLocation;
        }
        #endregion

        //----------------------------------------------------------------------
        // PortalSystemSaveData
        //----------------------------------------------------------------------
        /// <summary>
        /// Class used to save the enabled state of this portal system
        /// </summary>
        [System.Serializable]
        public class PortalSystemSaveData : SavableData
        {
            #region public members
            /// <summary>
            /// One flag per location in flattened order: all locations of the first portal type,
            /// then those of the next type, and so on; e.g. a type with two locations followed by a
            /// type with one gives indices 0 and 1 for the first and 2 for the second.
            /// </summary>
            public List<bool> locationLockedList = new List<bool>();
            /// <summary>
            /// Parallel to locationLockedList: the same index refers to the same location.
            /// </summary>
            public List<bool> locationLastUsedList = new List<bool>();
            #endregion
        }

        #region MonoBehaviour        
        /// <summary>
        /// The first instance becomes the singleton and, only in play mode, survives scene loads;
        /// any other instance that awakens later destroys its whole game object.
        /// </summary>
        void Awake()
        {
            if (s_instance == null)
            {
                if (Application.isPlaying)
                {
                    // keep this instance alive across scene loads
                    DontDestroyOnLoad(this.gameObject);
                }
                s_instance = this;
            }
            else if (s_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        void Start()
        {
            // Must run before ApplyPortalSystemSaveData overwrites the flags with saved values,
            // otherwise the snapshot used by ClearLockInfo would hold saved rather than inspector
            // values.
            CacheInitialLockinfo();

            /// Create default save data
            StorybookSaveGameDataConfig saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
            // PreparePortalSystemSaveData fills the lists at save time and
            // InitPortalSystemSaveData builds them when no saved data exists; the returned object
            // replaces the default instance created with the field.
            m_portalSystemSaveData = savableObject.InitAndRetrieveSavableData(m_portalSystemSaveData,
                                                                              saveGameDataConfig.GetCheckpointSectionId(),
                                                                              PreparePortalSystemSaveData,
                                                                              InitPortalSystemSaveData,
                                                                              SavableObject.SaveMode.SAVE_ALWAYS) as PortalSystemSaveData;

            // Copies the loaded flags onto the runtime locations. A saved list shorter than the
            // current location count is padded with the current location values.
            ApplyPortalSystemSaveData();

            SaveSystem saveSystem = SaveSystem.Instance;
            // Kept in a field so OnDestroy can unsubscribe the same listener object.
            m_onSlotLoadMethod = new ListenerMethod<ObjectId, SaveGameMessage>(OnSlotLoadEvent);
            saveSystem.SubscribeToSlotLoadEvent(m_onSlotLoadMethod);

            GameState gameState = GameState.Instance;
            gameState.SubscribeToGameChangeStateEvent(GameChangeStateEvent);
        }

        void OnDestroy()
        {
            // Only the registered singleton unsubscribes and clears the static reference, so
            // destroying a duplicate leaves the live instance in place.
            if (s_instance == this)
            {
                if (Application.isPlaying)
                {
                    SaveSystem saveSystem = SaveSystem.Instance;
                    // Unsubscribing is skipped when the other singleton is not available.
                    if (saveSystem != null)
                    {
                        saveSystem.UnsubscribeFromSlotLoadEvent(m_onSlotLoadMethod);
                    }

                    GameState gameState = GameState.Instance;
                    if (gameState != null)
                    {
                        gameState.UnsubscribeFromGameChangeStateEvent(GameChangeStateEvent);
                    }
                }
                s_instance = null;
            }
        }       
        #endregion

        #region portal used event        
        /// <summary>
        /// Adding the same delegate again is ignored; delegate equality treats the same method on
        /// the same target as a duplicate, so a listener is never invoked twice per event.
        /// </summary>
        public void SubscribeToPortalUsedEvent(OnPortalUsedEvent portalUsedDelegate)
        {
            // check if we are already subscribed
            if (m_onPortalUsedEvent != null && m_onPortalUsedEvent.GetInvocationList().Contains(portalUsedDelegate))
            {
                return;
            }

            m_onPortalUsedEvent += portalUsedDelegate;
        }

        public void UnsubscribeFromPortalUsedEvent(OnPortalUsedEvent portalUsedDelegate)
        {
            if (m_onPortalUsedEvent == null)
            {
                return;
            }

            // Removing a delegate that was never added leaves the invocation list unchanged.
            m_onPortalUsedEvent -= portalUsedDelegate;
        }

        private OnPortalUsedEvent m_onPortalUsedEvent;
        #endregion

        #region portal active event        
        /// <summary>
        /// Same duplicate check as SubscribeToPortalUsedEvent, applied to the activation event.
        /// </summary>
        public void SubscribeToPortalActivated(OnPortalActivated portalActivatedDelegate)
        {
            // check if we are already subscribed
            if (m_onPortalActivatedEvent != null && m_onPortalActivatedEvent.GetInvocationList().Contains(portalActivatedDelegate))
            {
                return;
            }

            m_onPortalActivatedEvent += portalActivatedDelegate;
        }

        public void UnsubscribeFromPortalActivated(OnPortalActivated portalActivatedDelegate)
        {
            if (m_onPortalActivatedEvent == null)
            {
                return;
            }

            m_onPortalActivatedEvent -= portalActivatedDelegate;
        }

        private OnPortalActivated m_onPortalActivatedEvent;
        #endregion

        #region save system        
        /// <summary>
        /// Initialize save data when save objects are not found in the save game file
        /// NOTE: This happen only the first time
        /// </summary>
        void InitPortalSystemSaveData()
        {
            // Rebuilds both lists from scratch with the current runtime flags, one entry per
            // location in flattened order, so each length equals the total location count.
            List<bool> locationLockedList = m_portalSystemSaveData.locationLockedList;
            locationLockedList.Clear();

            List<bool> locationLastUsedList = m_portalSystemSaveData.locationLastUsedList;
            locationLastUsedList.Clear();

            for (int i = 0; i < portalTypeLocationList.Count; i++)
            {
                PortalTypeLocation portalTypeLocation = portalTypeLocationList[i];
                List<PortalLocationInfo> portalLocationList = portalTypeLocation.portalLocationList;
                for (int j = 0; j < portalLocationList.Count; j++)
                {
                    PortalLocationInfo portalLocationInfo = portalLocationList[j];
                    locationLockedList.Add(portalLocationInfo.locked);
                    locationLastUsedList.Add(portalLocationInfo.lastUsed);
                }
            }
        }

        /// <summary>
        /// Save game data
        /// </summary>
        void PreparePortalSystemSaveData()
        {
            // save portal locations
            List<bool> locationLockedList = m_portalSystemSaveData.locationLockedList;
            // Writes into existing slots by position instead of appending, which relies on both
            // lists already having one entry per location; ApplyPortalSystemSaveData pads them to
            // that length.
            int locationIndex = 0;
            List<bool> locationLastUsedList = m_portalSystemSaveData.locationLastUsedList;
            int locationUsedIndex = 0;
            // these two list must match
            for (int i = 0; i < portalTypeLocationList.Count; i++)
            {
                PortalTypeLocation portalTypeLocation = portalTypeLocationList[i];
                List<PortalLocationInfo> portalLocationList = portalTypeLocation.portalLocationList;
                for (int j = 0; j < portalLocationList.Count; j++)
                {
                    PortalLocationInfo portalLocationInfo = portalLocationList[j];
                    locationLockedList[locationIndex] = portalLocationInfo.locked;
                    locationIndex++;

                    // A null last-used list is skipped, so only the locked flags are written.
                    if (locationLastUsedList != null)
                    {
                        locationLastUsedList[locationUsedIndex] = portalLocationInfo.lastUsed;
                        locationUsedIndex++;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Apply save data
        /// </summary>
        void ApplyPortalSystemSaveData()
        {
            // portal location info
            List<bool> locationLockedList = m_portalSystemSaveData.locationLockedList;
            // Both indexes advance once per location, so entry k of each list belongs to the same
            // location.
            int locationIndex = 0;
            List<bool> locationLastUsedList = m_portalSystemSaveData.locationLastUsedList;
            int locationUsedIndex = 0;
            // these two list must match
            for (int i = 0; i < portalTypeLocationList.Count; i++)
            {
                PortalTypeLocation portalTypeLocation = portalTypeLocationList[i];
                List<PortalLocationInfo> portalLocationList = portalTypeLocation.portalLocationList;
                for (int j = 0; j < portalLocationList.Count; j++)
                {
                    PortalLocationInfo portalLocationInfo = portalLocationList[j];
                    // A saved entry is copied onto the location; when the saved list is shorter,
                    // the location's current flag is appended instead. Example: two saved entries
                    // and three locations load the first two and append the third location's
                    // inspector value. Saved entries beyond the location count are left untouched.
                    if (locationIndex < locationLockedList.Count)
                    {
                        portalLocationInfo.locked = locationLockedList[locationIndex];
                    }
                    else
                    {
                        locationLockedList.Add(portalLocationInfo.locked);
                    }
                    locationIndex++;

                    // A null last-used list leaves the lastUsed flags as they are.
                    if (locationLastUsedList != null)
                    {
                        if (locationUsedIndex < locationLastUsedList.Count)
                        {
                            portalLocationInfo.lastUsed = locationLastUsedList[locationUsedIndex];
                        }
                        else
                        {
                            locationLastUsedList.Add(portalLocationInfo.lastUsed);
                        }
                        locationUsedIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only when the loaded slot is the current gameplay slot; the retrieved object
        /// replaces the save data reference, so later saves and ClearLockInfo work on it.
        /// </summary>
        void OnSlotLoadEvent(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            SaveSystem saveSystem = SaveSystem.Instance;

            ObjectId currentGameplaySlotId = saveSystem.GetCurrentGameplaySlotId();
            if (currentGameplaySlotId == slotId)
            {
                m_portalSystemSaveData = savableObject.RetrieveSavableData(null) as PortalSystemSaveData;

                ApplyPortalSystemSaveData();
            }
        }

        void GameChangeStateEvent(GameState.EState gameState)
        {
            // When the user back to the main menu, clear the lock info, so the next time the user
            // will play he will see initial info
            if (gameState == GameState.EState.eGameExit)
            {
                ClearLockInfo();
            }
        }

        private ListenerMethod<ObjectId, SaveGameMessage> m_onSlotLoadMethod;
        #endregion

        #region private methods
        /// <summary>
        /// Sets lastUsed on every location of the type, true for the start location and false for
        /// all others, so only one location per type stays flagged unless location ids repeat.
        /// </summary>
        void SetLastUsed(ObjectId portalTypeId, ObjectId startLocationId)
        {
            // applied to all the locations list
            List<PortalLocationInfo> portalLocationList = GetPortalLocationList(portalTypeId);
            for (int i = 0; i < portalLocationList.Count; i++)
            {
                PortalLocationInfo portalLocationInfo = portalLocationList[i];
                portalLocationInfo.lastUsed = (portalLocationInfo.locationId == startLocationId);
            }
        }

        /// <summary>
        /// Appends rather than clears, so the snapshot holds one entry per location in flattened
        /// order only if this runs a single time.
        /// </summary>
        void CacheInitialLockinfo()
        {
            // NOTE: This function should be called only once
            for (int i = 0; i < portalTypeLocationList.Count; i++)
            {
                PortalTypeLocation portalTypeLocation = portalTypeLocationList[i];
                List<PortalLocationInfo> portalLocationList = portalTypeLocation.portalLocationList;
                for (int j = 0; j < portalLocationList.Count; j++)
                {
                    PortalLocationInfo portalLocationInfo = portalLocationList[j];
                    m_initialLocationLockedList.Add(portalLocationInfo.locked);
                    m_initialLocationLastUsedList.Add(portalLocationInfo.lastUsed); 
                }
            }
        }

        /// <summary>
        /// Restores each location from the snapshot by flattened index, then overwrites the save
        /// data lists entry by entry so the next save also stores the initial state.
        /// </summary>
        void ClearLockInfo()
        {
            int locationIndex = 0;
            for (int i = 0; i < portalTypeLocationList.Count; i++)
            {
                PortalTypeLocation portalTypeLocation = portalTypeLocationList[i];
                List<PortalLocationInfo> portalLocationList = portalTypeLocation.portalLocationList;
                for (int j = 0; j < portalLocationList.Count; j++)
                {
                    PortalLocationInfo portalLocationInfo = portalLocationList[j];
                    portalLocationInfo.locked = m_initialLocationLockedList[locationIndex];
                    portalLocationInfo.lastUsed = m_initialLocationLastUsedList[locationIndex];
                    locationIndex++;
                }
            }
            List<bool> locationLockedList = m_portalSystemSaveData.locationLockedList;
            for (int i = 0; i < locationLockedList.Count; i++)
            {
                locationLockedList[i] = m_initialLocationLockedList[i];
            }
            List<bool> locationLastUsedList = m_portalSystemSaveData.locationLastUsedList;
            for (int i = 0; i < locationLastUsedList.Count; i++)
            {
                locationLastUsedList[i] = m_initialLocationLastUsedList[i];
            }
        }

        /// <summary>
        /// Starts as an empty instance and is replaced in Start and on slot load by the object the
        /// save system returns.
        /// </summary>
        private PortalSystemSaveData m_portalSystemSaveData = new PortalSystemSaveData();

        /// <summary>
        /// Snapshot filled by CacheInitialLockinfo and read by ClearLockInfo, indexed like the save
        /// data lists.
        /// </summary>
        List<bool> m_initialLocationLockedList = new List<bool>();
        List<bool> m_initialLocationLastUsedList = new List<bool>();
        #endregion

        /// <summary>
        /// Updated through SetId on activation and SetInvalid on deactivation instead of being
        /// reassigned.
        /// </summary>
        private ObjectId m_activePortalType = new ObjectId(string.Empty, ObjectId.Usage.Animator);
        /// <summary>
        /// Destination kept between activation and deactivation.
        /// </summary>
        private PortalLocationInfo m_activeDestination;
    }
}//end namespace
