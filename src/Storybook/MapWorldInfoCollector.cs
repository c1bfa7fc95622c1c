/*
 * Serializable per-world totals and used counts for NPCs and chests. Its setters just store values
 * without raising any event. DeepReset and ResetInfos both zero all four counters and leave the
 * world id in place.
 */
using System;
using UnityEngine;

namespace Storybook
{
	[Serializable]
	public class MapWorldInfoCollector
	{
		#region Members
		[SerializeField]
		private ObjectId				m_worldId		= null;
		
		[SerializeField]
		private int				m_totalNpc		= 0;
		[SerializeField]
		private int				m_usedNpc		= 0;
		[SerializeField]
		private int				m_totalChests	= 0;
		[SerializeField]
		private int				m_usedChests	= 0;
		#endregion

		#region Constructors
		public MapWorldInfoCollector(ObjectId id)
		{
			m_worldId = id;
		}

		public MapWorldInfoCollector()
		{
		}
		#endregion

		#region Accessors
		public int NumTotalNPCs
		{
			get {
				return m_totalNpc;
			}
		}

		public int NumTotalChests
		{
			get {
				return m_totalChests;
			}
		}

		public int NumUsedNPCs
		{
			get {
				return m_usedNpc;
			}
		}

		public int NumUsedChests
		{
			get {
				return m_usedChests;
			}
		}

		public ObjectId Id
		{
			get {
				return m_worldId;
			}
		}
		#endregion

		#region Setters
		/// <summary>
		/// Stores a new ObjectId built from id instead of the caller's instance.
		/// </summary>
		public void SetWorldId(ObjectId id) {
			m_worldId = new ObjectId( id );
		}

		public void SetTotalNpc(int numNpc)
		{
			if (m_totalNpc != numNpc) {
				m_totalNpc = numNpc;
			}
		}

		public void SetTotalChests(int numChests)
		{
			if (m_totalChests != numChests) {
				m_totalChests = numChests;
			}
		}

		public void SetUsedNpc(int numNpc)
		{
			if (m_usedNpc != numNpc) {
				m_usedNpc = numNpc;
			}
		}

		public void SetUsedChests(int numChests)
		{
			if (m_usedChests != numChests) {
				m_usedChests = numChests;
			}
		}

		#endregion

		#region Operations
		/// <summary>
		/// Has the same effect as ResetInfos, since this record has no visited state to clear.
		/// </summary>
		public void DeepReset() {
			ResetInfos();
		}

		public void ResetInfos() {
			m_usedChests = 0;
			m_usedNpc = 0;
			m_totalChests = 0;
			m_totalNpc = 0;
		}
		#endregion
	}
}
