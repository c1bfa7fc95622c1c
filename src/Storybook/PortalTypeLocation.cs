/*
 * Serializable data describing portal destinations. PortalTypeLocation groups the destinations
 * available to one portal type. Portal.WarmUpAwake fills in each location's position and scene at
 * runtime.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Storybook
{
    [System.Serializable]
    public class PortalLocationInfo
    {
        [Tooltip("Id of the location")]
        public ObjectId locationId;
        [Tooltip("Id of the localized string associated to the name of this location")]
        public ObjectId locationNameId;
        [Tooltip("Location locked state")]
        public bool locked;
        /// <summary>
        /// Hidden because Portal.WarmUpAwake overwrites it from the portal's respawn point.
        /// </summary>
        [HideInInspector]
        public Vector3 position;
        /// <summary>
        /// Read by Portal.SetLastUsedLocationAsDestination, where only the first entry set to true
        /// counts.
        /// </summary>
        [HideInInspector]
        public bool lastUsed = false;
        [Tooltip("Name of the scene associated to this location")]
        public string sceneName;
    }

    [System.Serializable]
    public class PortalTypeLocation
    {
        [Tooltip("Identify the set of destination available to the portal")]
        public ObjectId portalTypeId;
        [Tooltip("List of destination associated to the portal type")]
        public List<PortalLocationInfo> portalLocationList;
    }
}
