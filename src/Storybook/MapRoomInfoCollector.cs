/*
 * Serializable record of what the map knows about one room: its id, a visited flag, portal,
 * checkpoint and chest counts, and three lists of NPC ids by status. The Set methods replace
 * values and raise OnChange; the int setters do so only when the value actually differs. The
 * Increment, Decrement, Add, Remove and reset operations change data silently. Callers that use
 * them must call NotifyChanges to inform listeners.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Storybook
{
	[Serializable]
	public class MapRoomInfoCollector
	{
		#region Members
		public Action OnChange;
		public Action OnRelease;

		[SerializeField]
		private ObjectId		m_roomId		= null;
		[SerializeField]
		private bool			m_visited		= false;
		[SerializeField]
		private int				m_numPortals	= 0;
		[SerializeField]
		private int				m_numCheckPoints= 0;
		[SerializeField]
		private int				m_numChests		= 0;

		[SerializeField]
		List<ObjectId>			m_readyNPCs		= new List<ObjectId>();
		[SerializeField]
		List<ObjectId>			m_questNPCs		= new List<ObjectId>();
		[SerializeField]
		List<ObjectId>			m_accomplishedNPCs		= new List<ObjectId>();
		#endregion

		#region Constructors
		public MapRoomInfoCollector(ObjectId id)
		{
			m_roomId = id;
		}

		public MapRoomInfoCollector()
		{
		}
		#endregion

		#region Accessors
		public ObjectId Id
		{
			get {
				return m_roomId;
			}
		}

		public int NumPortals
		{
			get {
				return m_numPortals;
			}
		}

		public int NumCheckpoints
		{
			get {
				return m_numCheckPoints;
			}
		}

		public int NumChest
		{
			get {
				return m_numChests;
			}
		}

		/// <summary>
		/// Returns the live list, so changes made through it bypass OnChange.
		/// </summary>
		public List<ObjectId> ReadyNPCs
		{
			get {
				return m_readyNPCs;
			}
		}

		public List<ObjectId> QuestNPCs
		{
			get {
				return m_questNPCs;
			}
		}

		public List<ObjectId> AccomplishedNPCs
		{
			get {
				return m_accomplishedNPCs;
			}
		}

		public bool IsVisited
		{
			get {
				return m_visited;
			}
		}

		public bool HasPortals
		{
			get {
				return m_numPortals > 0;
			}
		}

		public bool HasCheckpoints
		{
			get {
				return m_numCheckPoints > 0;
			}
		}

		public bool HasReadyNPCs
		{
			get {
				return m_readyNPCs.Count > 0;
			}
		}

		public bool HasQuestNPCs
		{
			get {
				return m_questNPCs.Count > 0;
			}
		}

		public bool HasAccomplishedNPCs
		{
			get {
				return m_accomplishedNPCs.Count > 0;
			}
		}

		public bool HasChests
		{
			get {
				return m_numChests > 0;
			}
		}
		#endregion

		#region Setters
		/// <summary>
		/// Stores a new ObjectId built from id instead of keeping the caller's instance.
		/// </summary>
		public void SetRoomId(ObjectId id) {
			m_roomId = new ObjectId( id );
		}

		public void SetNumPortals(int numPortals)
		{
			if (m_numPortals != numPortals) {
				m_numPortals = numPortals;

				if (OnChange != null) {
					OnChange();
				}
			}
		}

		public void SetNumCheckpoints(int numCheckpoints)
		{
			if (m_numCheckPoints != numCheckpoints) {
				m_numCheckPoints = numCheckpoints;

				if (OnChange != null) {
					OnChange();
				}
			}

		}

		public void SetNumChests(int numChests)
		{
			if (m_numChests != numChests) {
				m_numChests = numChests;

				if (OnChange != null) {
					OnChange();
				}
			}

		}

		/// <summary>
		/// The list is only read despite the ref. Its items, duplicates included, are copied into
		/// the existing list, and OnChange fires even when the contents did not change.
		/// </summary>
		public void SetReadyNPCs(ref List<ObjectId> NPCs)
		{
			m_readyNPCs.Clear();
			foreach (var id in NPCs) {
				m_readyNPCs.Add(id);
			}

			if (OnChange != null) {
				OnChange();
			}

		}

		public void SetQuestNPCs(ref List<ObjectId> NPCs)
		{
			m_questNPCs.Clear();
			foreach (var id in NPCs) {
				m_questNPCs.Add(id);
			}

			if (OnChange != null) {
				OnChange();
			}
		}
		public void SetAccomplishedNPCs(ref List<ObjectId> NPCs)
		{
			m_accomplishedNPCs.Clear();
			foreach (var id in NPCs) {
				m_accomplishedNPCs.Add(id);
			}

			if (OnChange != null) {
				OnChange();
			}
		}
		#endregion

		#region Operations
		/// <summary>
		/// Clears only the three counters; the visited flag and the NPC lists keep their values.
		/// </summary>
		public void ResetInfos() {
			m_numPortals = 0;
			m_numCheckPoints = 0;
			m_numChests = 0;
		}

		/// <summary>
		/// Also clears the visited flag, but the NPC lists still survive.
		/// </summary>
		public void DeepReset() {
			m_visited = false;
			ResetInfos();
		}

		public void Visited() {
			m_visited = true;
		}

		public void NotVisited() {
			m_visited = false;
		}

		public void IncrementPortals() {
			m_numPortals++;

		}

		/// <summary>
		/// Floors at zero, so decrementing an empty count leaves it at 0; the increments have no
		/// upper bound.
		/// </summary>
		public void DecrementPortals() {

			if (m_numPortals == 0) {
				return;
			}

			m_numPortals--;
		}

		public void IncrementCheckpoints() {
			m_numCheckPoints++;

		}

		public void AddReadyNPCs( ObjectId npcId ) {
			// Contains uses ObjectId equality, so this path stores each id at most once, unlike
			// SetReadyNPCs, which copies duplicates.
			if (!m_readyNPCs.Contains(npcId)) {
				m_readyNPCs.Add(npcId);
			}
		}

		public void AddQuestNPCs( ObjectId npcId ) {
			if (!m_questNPCs.Contains(npcId)) {
				m_questNPCs.Add(npcId);
			}
		}

		public void AddAccomplishedNPCs( ObjectId npcId ) {
			if (!m_accomplishedNPCs.Contains(npcId)) {
				m_accomplishedNPCs.Add( npcId );
			}
		}

		public void DecrementCheckpoints() {
			if (m_numCheckPoints == 0) {
				return;
			}
			m_numCheckPoints--;
		}

		public void IncrementChests() {
			m_numChests++;

		}

		public void DecrementChests() {

			if (m_numChests == 0) {
				return;
			}

			m_numChests--;
		}

		/// <summary>
		/// Removes only the first equal id; a missing id changes nothing.
		/// </summary>
		public void RemoveReadyNPCs( ObjectId npcId ) {
			m_readyNPCs.Remove(npcId);
		}

		public void RemoveQuestNPCs( ObjectId npcId ) {
			m_questNPCs.Remove(npcId);
		}

		public void RemoveAccomplishedNPCs( ObjectId npcId ) {
			m_accomplishedNPCs.Remove(npcId);
		}

		/// <summary>
		/// Lets callers raise OnChange once after a batch of silent updates.
		/// </summary>
		public void NotifyChanges() {
			if (OnChange != null) {
				OnChange();
			}
		}
		#endregion
	}
}
