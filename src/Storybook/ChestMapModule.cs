/*
 * Keeps chest counters for the map: a total, an opened count, and a count of chests opened since
 * the last checkpoint. ChestOpenedEvent raises both opened counters, while AddChestOpened raises
 * only the lasting one, so only ChestOpenedEvent openings are undone by RestoreTransitionState on
 * respawn. ResetTransitionState makes the openings permanent when a checkpoint is activated.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class ChestMapModule
    {
        #region Members

        private int m_chestTotalCount;
        private int m_openedChestCount;
        private int m_openedChestCountTransition;

        #endregion

        public ChestMapModule()
        {

        }

        public void InitModule()
        {

        }

        public void DestroyModule()
        {

        }

        #region Properties

        public int GetOpenedChestCount()
        {
            return m_openedChestCount;
        }

        public int GetChestTotalCount()
        {
            return m_chestTotalCount;
        }

        public void AddChestOpened()
        {
            m_openedChestCount++;
        }

        public void ChestOpenedEvent()
        {
            m_openedChestCount++;
            m_openedChestCountTransition++;
        }

        public void AddChest()
        {
            m_chestTotalCount ++;
        }

        #endregion

        #region Respawn rewind

        public void RestoreTransitionState()
        {
            // Example: 5 opened with 2 since the checkpoint gives 3. The transition counter is
            // cleared here, so a second respawn before a new checkpoint does not subtract it again.
            m_openedChestCount -= m_openedChestCountTransition;
            m_openedChestCountTransition = 0;
        }

        /// <summary>
        /// Called when a checkpoint is activated; openings made so far become permanent because the
        /// rewind no longer subtracts them.
        /// </summary>
        public void ResetTransitionState()
        {
            m_openedChestCountTransition = 0;
        }

		#endregion

		#region Map elements updates

		/// <summary>
		/// Tags the chest element with the room it was found in and reports whether it is already
		/// open; the caller counts the closed ones.
		/// </summary>
		public void UpdateChestMapElement(ObjectId sceneId, ObjectId roomId, MapElement mapElement, out bool chestOpened)
		{
			ChestMapElement chestMapElement = mapElement as ChestMapElement;
			chestMapElement.SetLocation(sceneId, roomId);

			chestOpened = chestMapElement.IsChestOpen;
        }

		#endregion
	}
}
