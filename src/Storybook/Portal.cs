/*
 * Holds the selectable destinations for this portal's type and tracks which one is current.
 * Navigation skips locked entries and this portal's own location. WarmUpAwake must run before
 * navigation: it publishes this portal's respawn position and scene into the shared PortalSystem
 * entry for its location, and loads the type's destination list. Previous/next selection moves the
 * index and raises the matching event, which is how listeners learn of page changes. The
 * open/closed flag is only stored here, and callers decide when to toggle it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Storybook
{
    public class Portal : MonoBehaviour, IWarmUp
    {

        [Tooltip("Portal type as setup on PortalSystem")]
        public ObjectId portalType;
        [Tooltip("Destination id associated to this portal as setup on PortalSystem")]
        public ObjectId associatedLocationId;
        [Tooltip("If true, the first destination shown on opening will be the last used location for this portal type, otherwise the first one unlocked")]
        public bool setLastUsedLocationAsDestination;
        [Tooltip("The position associated to the respawn")]
        public RespawnPoint respawnPoint;
        [Tooltip("Sector name that will be saved")]
        public ObjectId associatedSectorName;


        /// <summary>
        /// Both delegates receive the index before the change and the index after it.
        /// </summary>
        public delegate void OnPrevDestinationSelected(int previousDestinationIndex, int currentDestinationIndex);
        public delegate void OnNextDestinationSelected(int previousDestinationIndex, int currentDestinationIndex);
        /// <summary>
        /// Private, so outside code can only attach handlers through
        /// SubscribeToDestinationSelected.
        /// </summary>
        private event OnPrevDestinationSelected m_onPrevDestinationSelected;
        private event OnNextDestinationSelected m_onNextDestinationSelected;

        private bool m_isPortalOpened = false;
        /// <summary>
        /// Index into m_portalTypeDestinationList. It becomes -1 when
        /// SetFirstUnlockedLocationAsDestination finds no candidate.
        /// </summary>
        private int m_currentDestinationIndex = 0;
        // list of destinations associated to the type of portal
        // only location unlocked are considered for Next and Prev
        private List<PortalLocationInfo> m_portalTypeDestinationList = new List<PortalLocationInfo>();

        /// <summary>
        /// Indexes the list directly, so the list must already be filled by WarmUpAwake and the
        /// index must not be -1.
        /// </summary>
        public PortalLocationInfo GetCurrentDestination()
        {
            return m_portalTypeDestinationList[m_currentDestinationIndex];
        }

        public int GetCurrentDestinationIndex()
        {
            return m_currentDestinationIndex;
        }

        // return true if currentDestination is the first one
        public bool IsCurrentDestinationTheFirst()
        {
            // Stays 0 when no entry qualifies, so index 0 then counts as first. For [own location,
            // locked, X], the first candidate is 2.
            int firstUnlockedDestination = 0;

            for (int i = 0; i < m_portalTypeDestinationList.Count; i++)
            {
                PortalLocationInfo location = m_portalTypeDestinationList[i];

                // if new destination is not locked and not the same as the current one
                if(location.locationId != associatedLocationId && !location.locked)
                { 
                    firstUnlockedDestination = i;
                    break;
                }
            }

            return (m_currentDestinationIndex == firstUnlockedDestination);
        }

        // return true if currentDestination is the last one
        public bool IsCurrentDestinationTheLastOne()
        {
            // Same rule as above, scanning from the end. For [X, Y, locked], the last candidate is
            // 1.
            int lastUnlockedDestination = 0;

            for (int i = m_portalTypeDestinationList.Count - 1; i >= 0; i--)
            {
                PortalLocationInfo location = m_portalTypeDestinationList[i];

                // if new destination is not locked and not the same as the current one
                if (location.locationId != associatedLocationId && !location.locked)
                {
                    lastUnlockedDestination = i;
                    break;
                }
            }

            return (m_currentDestinationIndex == lastUnlockedDestination);
        }

        public void SetNextDestinationCurrent()
        {
            // Searches forward for the next candidate. For index 1 in [A, own, locked, D], it
            // lands on 3 and raises (1, 3). If none is found, the index stays put and no event
            // fires.
            int nextIndex = m_currentDestinationIndex + 1;

            for (int i = nextIndex; i < m_portalTypeDestinationList.Count; i++)
            {
                PortalLocationInfo locationInfo = m_portalTypeDestinationList[i];

                if (locationInfo.locationId != associatedLocationId && !locationInfo.locked)
                {
                    int previousDestinationIndex = m_currentDestinationIndex;
                    m_currentDestinationIndex = i;

                    if (m_onNextDestinationSelected != null)
                    {
                        m_onNextDestinationSelected(previousDestinationIndex, m_currentDestinationIndex);
                    }

                    break;
                }
            }
        }

        public void SetPrevDestinationCurrent()
        {
            // Mirror of SetNextDestinationCurrent: searches backward and raises the
            // previous-selection event with the old and new index.
            int prevIndex = m_currentDestinationIndex - 1;

            for (int i = prevIndex; i >= 0; i--)
            {
                PortalLocationInfo locationInfo = m_portalTypeDestinationList[i];

                if (locationInfo.locationId != associatedLocationId && !locationInfo.locked)
                {
                    int previousDestinationIndex = m_currentDestinationIndex;
                    m_currentDestinationIndex = i;

                    if (m_onPrevDestinationSelected != null)
                    {
                        m_onPrevDestinationSelected(previousDestinationIndex, m_currentDestinationIndex);
                    }
                    break;
                }
            }
        }

        public void SetFirstDestination()
        {
            if (m_portalTypeDestinationList != null)
            {
                // The inspector flag picks the starting page when the book opens.
                if (setLastUsedLocationAsDestination)
                {
                    SetLastUsedLocationAsDestination();
                }
                else
                {
                    SetFirstUnlockedLocationAsDestination();
                }
            }        
        }

        public void SetLastUsedLocationAsDestination()
        {
            bool found = false;

            for (int i = 0; i < m_portalTypeDestinationList.Count; i++)
            {
                PortalLocationInfo locationInfo = m_portalTypeDestinationList[i];

                // Only the first entry flagged lastUsed is considered. If it is this portal's own
                // location, the loop still stops, and the fallback below runs.
                if (locationInfo.lastUsed)
                {
                    if (locationInfo.locationId != associatedLocationId)
                    {
                        m_currentDestinationIndex = i;
                        found = true;
                    }
                    break;
                }
            }

            if(!found)
            {
                SetFirstUnlockedLocationAsDestination();
            }
        }

        public void OpenPortal()
        {
            m_isPortalOpened = true;
        }

        public void ClosePortal()
        {
            m_isPortalOpened = false;
        }

        public bool IsPortalOpen()
        {
            return m_isPortalOpened;
        }

        public void ActivateRespawnPoint()
        {
            respawnPoint.TryActivate();
        }

        public void SubscribeToDestinationSelected(OnPrevDestinationSelected onPrevDestinationSelected, OnNextDestinationSelected onNextDestinationSelected)
        {
            // GetInvocationList cannot be called on a null event, hence the null check first.
            // Contains avoids adding the same handler twice, because delegates built from the same
            // method and target compare equal.
            if (m_onPrevDestinationSelected == null || !m_onPrevDestinationSelected.GetInvocationList().Contains(onPrevDestinationSelected))
            {
                m_onPrevDestinationSelected += onPrevDestinationSelected;
            }

            if (m_onNextDestinationSelected == null || !m_onNextDestinationSelected.GetInvocationList().Contains(onNextDestinationSelected))
            {
                m_onNextDestinationSelected += onNextDestinationSelected;
            }
        }

        public void UnsubscribeFromDestinationSelected(OnPrevDestinationSelected onPrevDestinationSelected, OnNextDestinationSelected onNextDestinationSelected)
        {
            if (m_onPrevDestinationSelected != null)
            {
                // Removing a handler that was never added leaves the event unchanged.
                m_onPrevDestinationSelected -= onPrevDestinationSelected;
            }

            if (m_onNextDestinationSelected != null)
            {
                m_onNextDestinationSelected -= onNextDestinationSelected;

            }
        }

        #region Status interface

        public void WarmUpAwake()
        {		
            // If there is no PortalSystem, the destination list stays empty and only ClosePortal
            // runs.
            PortalSystem portalSystem = PortalSystem.Instance;

            if(portalSystem != null)
            {
                // set this gameobject name
                respawnPoint.gameObject.name = "Respawn_" + associatedLocationId.Id;

                // update the position on PortalSystem
                PortalLocationInfo currentLocationInfo = portalSystem.GetPortalLocation(portalType, associatedLocationId);
                if(currentLocationInfo != null)
                {
                    // Other portals send the brigade to this stored position and scene, so it must
                    // be written before any of them travels here.
                    currentLocationInfo.position = respawnPoint.transform.position;
                    currentLocationInfo.sceneName = gameObject.scene.name;
                }
                
                m_portalTypeDestinationList = portalSystem.GetPortalLocationList(portalType);
            }

            // Every portal starts closed after warm-up.
            ClosePortal();        
        }

        public void WarmUpStart()
        {
            ;
        }

        public void WarmUpUpdate()
        {
            ;
        }

        public void WarmUpOnDestroy()
        {
            ;
        }

        private void SetFirstUnlockedLocationAsDestination()
        {
            // Preset to -1 so the result shows that no unlocked destination other than this
            // portal's own exists.
            m_currentDestinationIndex = -1;

            for (int i = 0; i < m_portalTypeDestinationList.Count; i++)
            {
                PortalLocationInfo locationInfo = m_portalTypeDestinationList[i];

                if (!locationInfo.locked && locationInfo.locationId != associatedLocationId)
                {
                    m_currentDestinationIndex = i;
                    break;
                }
            }
        }

        #endregion
    }
}
