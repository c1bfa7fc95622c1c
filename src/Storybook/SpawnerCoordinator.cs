using System;
using System.Collections.Generic;
using System.Linq;
using Storybook.Utils;
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Coordinate all the SpawnerWave objects in the level.
	/// </summary>
	public class SpawnerCoordinator : MonoBehaviour, IRestorableObject, IPausable
	{
		[Header("General settings")]
		public bool isTriggered = false;
		public bool manualDeactivation = false;
		[Header("Events")]
		public GameEventObserver GameObserver;
		[Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
		public SavableObject savableObject;
		public bool Loop = false;
		public bool ManualWaveSpawn = false;
		public EndSpawnerEvent EndEvent = new EndSpawnerEvent();
		public SpawnerWaveCompletedEvent WaveCompletedEvent = new SpawnerWaveCompletedEvent();
		[Header("Spawner waves configuration")]
		public bool Ordered = true;
		[Header("Spawner waves")]
		public List<SpawnerWave> SpawnerWaveList = new List<SpawnerWave>();

		private List<SpawnerWave> m_spawnerWaveList = null;
		private int m_useSpawnerWaveCounter = 0;
		private int m_finishedSpawnerWaveCounter = 0;
		private bool m_startNextSpawnerWave = true;
		private bool m_endSpawnerEventSent = false;
		// State backup of the object.
		private SpawnerCoordinatorSaveState m_spawnerCoordinatorSaveState = new SpawnerCoordinatorSaveState();
		private PausableObject m_pausableObject = new PausableObject();

		/// <summary>
		/// Activate the spawner coordinator.
		/// </summary>
		public void Activate()
		{
			enabled = true;
			UpdateSaveObjectsState();
		}

		/// <summary>
		/// Deactivate the spawner coordinator.
		/// </summary>
		public void Deactivate()
		{
			enabled = false;
			UpdateSaveObjectsState();
		}

		public void SetLoop(bool loop)
		{
			Loop = loop;
		}

		/// <summary>
		/// Activate the next spawner.
		/// </summary>
		public void WaveCompleted()
		{
			++m_finishedSpawnerWaveCounter;

			// In manual mode completion never starts the next wave; StartNextWave must be called.
			m_startNextSpawnerWave = (!ManualWaveSpawn) ? (m_finishedSpawnerWaveCounter < m_spawnerWaveList.Count) : false;

			WaveCompletedEvent.SendSpawnerWaveCompletedEvent();
		}

		public void StartNextWave()
		{
			// Ignored unless manual mode is on and waves remain, so extra calls cannot start waves
			// past the end.
			m_startNextSpawnerWave = (ManualWaveSpawn && (m_useSpawnerWaveCounter < m_spawnerWaveList.Count));
		}

		/// <summary>
		/// Save the state of the object.
		/// </summary>
		public void SaveState(ObjectId respawnerId)
		{
			SaveSpawnerCoordinatorState();
		}

		/// <summary>
		/// Restore the state of the object.
		/// </summary>
		public void RestoreState(ObjectId respawnerId)
		{
			// retrieve the saved loop configuration
			Loop = m_spawnerCoordinatorSaveState.loopEnabled;

			// if the backup state was activated, then start the coordinator.
			if (m_spawnerCoordinatorSaveState.activated)
			{
				// make sure that all the wave have been deactivated
				// (this is necessary to avoid the counters of being reused)
				foreach (SpawnerWave spawnerWaveObject in SpawnerWaveList)
				{
					// Runs before the reset so spawners drop their lists and offsets before
					// counters restart.
					spawnerWaveObject.Deactivate();
				}

				// set the counters to their default values.
				ResetSpawnerCoordinator();

				// enable the coodinator
				enabled = true;
			}
			// else hold the coordinator
			else
			{
				enabled = false;
			}
		}

		public bool IsPaused
		{
			get { return m_pausableObject.IsPaused; }
		}

		/// <summary>
		/// Return the number of active spawned object.
		/// </summary>
		public int GetLiveSpawnedObjectsCount()
		{
			int liveSpawnedObjects = 0;
			// Only waves already started are summed; later entries have not spawned anything yet.
			for (int i = 0; i < m_useSpawnerWaveCounter; ++i)
			{
				liveSpawnedObjects += m_spawnerWaveList[i].GetLiveSpawnedObjectsCount();
			}
			return liveSpawnedObjects;
		}

		/// <summary>
		/// Return the number of enabled spawned object.
		/// </summary>
		public int GetActiveSpawnedObjectsCount()
		{
			int activeSpawnedObjects = 0;
			for (int i = 0; i < m_useSpawnerWaveCounter; ++i)
			{
				activeSpawnedObjects += m_spawnerWaveList[i].GetActiveSpawnedObjectsCount();
			}
			return activeSpawnedObjects;
		}

		private void Start()
		{
			// In manual mode the first wave also waits for StartNextWave.
			m_startNextSpawnerWave = !ManualWaveSpawn;

			foreach (SpawnerWave spawnerWaveObject in SpawnerWaveList)
			{
				spawnerWaveObject.SetSpawnerCoordinatorOwner(this);
			}

			GameObserver.SetOnCheckpointActivated(SaveState);
			GameObserver.SetOnCheckpointRespawn(RestoreState);
			GameObserver.SetOnQuickRespawnActivated(SaveState);
			GameObserver.SetOnQuickRespawnRespawn(RestoreState);
			// The observer stays inactive until the enabled state differs from the saved one.
			GameObserver.Deactivate();

			if (isTriggered)
			{
				// Triggered coordinators wait for Activate, which also marks the state as
				// modified.
				Deactivate();
			}

			if (savableObject != null)
			{
				Storybook.StorybookSaveGameDataConfig saveGameDataConfig = Storybook.SaveSystem.Instance.SaveGameDataConfig as Storybook.StorybookSaveGameDataConfig;

				m_spawnerCoordinatorSaveState = savableObject.InitAndRetrieveSavableData(
					m_spawnerCoordinatorSaveState,
					saveGameDataConfig.GetCheckpointSectionId(),
					SaveSpawnerCoordinatorState,
					SaveSpawnerCoordinatorState,
					SavableObject.SaveMode.SAVE_ON_CHANGES) as SpawnerCoordinatorSaveState;

				// initialize the state of the object according to the
				// retrieved data.
				RestoreState(null);
			}
			else
			{
				// initialize the state of the object manually
				SaveSpawnerCoordinatorState();
			}
		}

		private void Update()
		{
			//
			// The coordinator has multiple states (play, pause)
			if (IsPaused)
			{
				return;
			}

			//
			// activate the spawner
			if (m_startNextSpawnerWave)
			{
				// prevent the next spawner activation at the next update
				m_startNextSpawnerWave = false;

				// retrieve the next spawner in the list
				SpawnerWave nextSpawnerWaveObject = GetNextSpawnerWave();
				// When Loop is on, the wave counter keeps growing and the modulo in
				// GetNextSpawnerWave wraps back to the first wave.
				nextSpawnerWaveObject.enabled = true;
			}

			//
			// Deactivate the coordinator when all the waves have completed their cycle of spawns.
			if (m_finishedSpawnerWaveCounter == m_spawnerWaveList.Count)
			{
				if (Loop)
				{
					ResetSpawnerCoordinator();
				}
				else
				{
					if (!m_endSpawnerEventSent)
					{
						m_endSpawnerEventSent = true;
						// Sent once per run; the flag resets only in ResetSpawnerCoordinator.
						EndEvent.SendEndSpawnerEvent();
					}

					if (!manualDeactivation)
					{
						// Waits until every spawned object from started waves has been disabled.
						CheckForDeactivation();
					}
				}
			}
		}

		private void OnEnable()
		{
			m_pausableObject.SubscribeToGamePauseEvent(null);
			// Every enable restarts from the first wave and reshuffles when unordered.
			ResetSpawnerCoordinator();
		}

		private void OnDisable()
		{
			foreach (SpawnerWave spawnerWaveObject in SpawnerWaveList)
			{
				spawnerWaveObject.Deactivate();
			}
			m_pausableObject.UnsubscribeFromGamePauseEvent();
		}

		/// <summary>
		/// Return the next waver to activate.
		/// </summary>
		private SpawnerWave GetNextSpawnerWave()
		{
			int useIndex = (m_useSpawnerWaveCounter % m_spawnerWaveList.Count);
			++m_useSpawnerWaveCounter;

			return m_spawnerWaveList[useIndex];
		}

		/// <summary>
		/// Set the coordinator to its default state.
		/// </summary>
		private void ResetSpawnerCoordinator()
		{
			// (Re)Create a list with all the spawner waves.
			m_spawnerWaveList = SpawnerWaveList;

			// Pre-shuffle the waves spawners.
			if (!Ordered)
			{
				m_spawnerWaveList.Shuffle();
			}

			// (Re)Set counters to their default values.
			m_startNextSpawnerWave = (!ManualWaveSpawn);
			m_useSpawnerWaveCounter = 0;
			m_finishedSpawnerWaveCounter = 0;
			m_endSpawnerEventSent = false;
		}

		/// <summary>
		/// Save the state of the object.
		/// </summary>
		private void SaveSpawnerCoordinatorState()
		{
			m_spawnerCoordinatorSaveState.activated = enabled;
			m_spawnerCoordinatorSaveState.loopEnabled = Loop;
			GameObserver.Deactivate();
		}

		private void UpdateSaveObjectsState()
		{
			//
			// If the current object has not been saved yet in the game.
			if (enabled != m_spawnerCoordinatorSaveState.activated)
			{
				GameObserver.Activate();

				if (savableObject != null)
				{
					savableObject.SetObjectModified();
				}
			}
			//
			// else this object is considered as saved.
			else
			{
				GameObserver.Deactivate();

				if (savableObject != null)
				{
					savableObject.SetObjectSaved();
				}
			}
		}

		/// <summary>
		/// Deactivate the object when the last available enemy is dead.
		/// </summary>
		private void CheckForDeactivation()
		{
			int activeSpawnedObjects = GetActiveSpawnedObjectsCount();
			if (activeSpawnedObjects == 0)
			{
				Deactivate();
			}
		}

		/// <summary>
		/// The class representing the state of the object that can be saved during the game.
		/// </summary>
		[Serializable]
		public class SpawnerCoordinatorSaveState : SavableData
		{
			public bool activated = false;
			public bool loopEnabled = false;
		}
	}
}
