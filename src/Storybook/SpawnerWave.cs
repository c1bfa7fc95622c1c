using System;
using System.Collections.Generic;
using UnityEngine;
using Storybook.Utils;
using UnityEngine.Serialization;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Storybook;

namespace Storybook
{
	/// <summary>
	/// Coordinate the spawned activation in a given coordinator (SpawnerCoordinator).
	/// </summary>
	public class SpawnerWave : MonoBehaviour, IPausable
	{
		//
		// There are multiple type of conditions to switch from one SpawnerWave to another.
		//
		public enum NextSpawnerWaveCondition
		{
			Delay,
			RemainingLiveSpawnedObjects,
			/// <summary>
			/// Counts every started wave under the coordinator, not only this one.
			/// </summary>
			RemainingTotalLiveSpawnedObjects
		}

		[Header("General settings")]
		public float StartDelay = 0.0f;
		[Header("Spawner Succession")]
		public NextSpawnerWaveCondition NextWaveCondition = NextSpawnerWaveCondition.Delay;
		public float NextWaveDelay = 0.0f;
		[FormerlySerializedAs("NextWaveRemainingActiveSpawnedObjects")]
		public int NextWaveRemainingLiveSpawnedObjects = 0;
		[Header("Spawner behavior")]
		public float SpawnerDelay = 0.0f;

		public bool Ordered = true;
		[Header("Spawners")]
		public List<Spawner> SpawnerList = new List<Spawner>();

		private SpawnerCoordinator m_spawnerCoordinatorOwner = null;
		private List<Spawner> m_spawnerList = null;
		private bool m_startNextSpawner = true;
		private float m_startDelay = 0.0f;
		private float m_spawnerDelay = 0.0f;
		private float m_nextWaveDelay = 0.0f;
		private int m_useSpawnerCounter = 0;
		private int m_finishedSpawnerCounter = 0;

		/// <summary>
		/// Set the owner of the wave.
		/// </summary>
		public void SetSpawnerCoordinatorOwner(SpawnerCoordinator spawnerCoordinatorOwner)
		{
			m_spawnerCoordinatorOwner = spawnerCoordinatorOwner;
		}

		/// <summary>
		/// Activate the next spawner.
		/// </summary>
		public void StartNextSpawner()
		{
			++m_finishedSpawnerCounter;
			// When false, the wave stops starting spawners and waits for its switch condition.
			m_startNextSpawner = (m_finishedSpawnerCounter < m_spawnerList.Count);
		}

		/// <summary>
		/// Deactivate the wave.
		/// </summary>
		public void Deactivate()
		{
			enabled = false;

			// All spawners in the list are deactivated, including those never started.
			foreach (Spawner spawnerObject in SpawnerList)
			{
				spawnerObject.Deactivate();
			}
		}

		/// <summary>
		/// True if the SpawnerCoordinator is paused.
		/// </summary>
		public bool IsPaused
		{
			get
			{
				return m_spawnerCoordinatorOwner != null ? m_spawnerCoordinatorOwner.IsPaused : false;
			}
		}

		/// <summary>
		/// Return the number of active spawned object.
		/// </summary>
		public int GetLiveSpawnedObjectsCount()
		{
			int liveSpawnedObjects = 0;
			// Only spawners that finished spawning are counted; a spawner still running is left
			// out.
			for (int i = 0; i < m_finishedSpawnerCounter; ++i)
			{
				liveSpawnedObjects += m_spawnerList[i].GetLiveSpawnedObjectsCount();
			}
			return liveSpawnedObjects;
		}

		/// <summary>
		/// Return the number of enabled spawned object.
		/// </summary>
		public int GetActiveSpawnedObjectsCount()
		{
			int activeSpawnedObjects = 0;
			for (int i = 0; i < m_finishedSpawnerCounter; ++i)
			{
				activeSpawnedObjects += m_spawnerList[i].GetActiveSpawnedObjectsCount();
			}
			return activeSpawnedObjects;
		}

		private void Awake()
		{
			// Waves start only when the coordinator enables them.
			enabled = false;

			// Let each spawner know that this wave is its owner.
			foreach (Spawner spawnerObject in SpawnerList)
			{
				spawnerObject.SetSpawnerWaveOwner(this);
			}
		}

		private void OnEnable()
		{
			ResetSpawnerWave();
		}

		private void Update()
		{
			if (IsPaused)
			{
				return;
			}

			// If this is the first update after start, update the delay counter
			if (m_startDelay > 0.0f)
			{
				// Returns so spawning begins on the frame after the delay runs out.
				m_startDelay -= Time.deltaTime;
				return;
			}

			// Activate the next spawner.
			if (m_startNextSpawner)
			{
				// Update the delay counter which was previously be blocked to zero.
				m_spawnerDelay -= Time.deltaTime;

				// If the delay reach 0, then activate the next spawner and reset the counter.
				if (m_spawnerDelay <= 0.0f)
				{
					// To block the activation for the next frame.
					m_startNextSpawner = false;
					// Reset the delay counter.
					m_spawnerDelay = SpawnerDelay;

					// Return the next spawner in the list.
					Spawner nextSpawner = GetNextSpawner();
					// Activate the spawner.
					nextSpawner.enabled = true;
				}
			}

			// Execute the post action according to the wave specifications.
			if (m_finishedSpawnerCounter == m_spawnerList.Count)
			{
				// Retrieve the number of remaining active objects.
				if (CheckNextSpawnerWaveCondition())
				{
					// Tell to the coordinator that all the spawner have been completed
					// in order to activate the next spawner Wave according to the timer.
					m_spawnerCoordinatorOwner.WaveCompleted();

					// Disable the wave.
					enabled = false;
				}
			}
		}

		/// <summary>
		/// Return the next spawner in the list.
		/// </summary>
		private Spawner GetNextSpawner()
		{
			int useIndex = (m_useSpawnerCounter % m_spawnerList.Count);
			++m_useSpawnerCounter;

			return m_spawnerList[useIndex];
		}

		/// <summary>
		/// Return true if the condition is fulfilled to switch to the next wave.
		/// </summary>
		private bool CheckNextSpawnerWaveCondition()
		{
			bool nextWave = false;

			// Wait before switching if it is specified.
			if (NextWaveCondition == NextSpawnerWaveCondition.Delay)
			{
				m_nextWaveDelay -= Time.deltaTime;
				nextWave = (m_nextWaveDelay <= 0.0f);
			}
			// Retrieve the number of active object in the wave's spawners.
			else if (NextWaveCondition == NextSpawnerWaveCondition.RemainingLiveSpawnedObjects)
			{
				int removingLiveSpawn = GetLiveSpawnedObjectsCount();
				// At most this many live objects may remain, e.g. 2 switches once 2 or fewer are
				// alive.
				nextWave = (removingLiveSpawn <= NextWaveRemainingLiveSpawnedObjects);
			}
			// Retrieve the number of active object in the spawner coordinator.
			else if (NextWaveCondition == NextSpawnerWaveCondition.RemainingTotalLiveSpawnedObjects)
			{
				int removingLiveSpawn = m_spawnerCoordinatorOwner.GetLiveSpawnedObjectsCount();
				nextWave = (removingLiveSpawn <= NextWaveRemainingLiveSpawnedObjects);
			}

			return nextWave;
		}

		/// <summary>
		/// Set the wave to its default state.
		/// </summary>
		private void ResetSpawnerWave()
		{
			// (Re)Create a list with all the spawners.
			m_spawnerList = SpawnerList;

			// Pre-shuffle spawners.
			if (!Ordered)
			{
				// Shuffles the serialized SpawnerList in place.
				m_spawnerList.Shuffle();
			}

			// (Re)Set counters to their default values.
			m_startDelay = StartDelay;
			m_startNextSpawner = true;
			m_spawnerDelay = 0.0f;
			m_nextWaveDelay = NextWaveDelay;
			m_useSpawnerCounter = 0;
			m_finishedSpawnerCounter = 0;
		}
	}
}
