using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// This component represents a spawner used to periodically create spawnable objects in a given area.
	/// The spawner area is derived from the GameObject's extents. 
	/// </summary>
	public class Spawner : MonoBehaviour
	{
		/// <summary>
		/// Once the spawned count equals this value the spawner hands control to the next one, so
		/// zero ends it after the first frame's check, and a spawner whose pool keeps failing never
		/// reaches it.
		/// </summary>
		public int SpawnNumber = 0;
		public float SpawnDelay = 0.0f;
		public float SpawnAngleMin = 0.0f;
		public float SpawnAngleMax = 0.0f;
		public float SpawnStrengthMin = 0.0f;
		public float SpawnStrengthMax = 0.0f;
		public ObjectId SpawnableObjectId = new ObjectId("Spawnable object Id", ObjectId.Usage.Animator);
		public SpawnEvent spawnEvent = new SpawnEvent();

		private SpawnerSystem	m_spawnerSystem = null;
		private SpawnerWave		m_spawnerWaveOwner = null;
		private bool			m_LoadComplete = false;
		private Vector2			m_halfSizeSpawnArea = new Vector2(0.0f, 0.0f);
		private float			m_spawnDelay = 0.0f;
		private int				m_spawnedObjectsCounter = 0;
		private int				m_liveSpawnedObjectsCounter = 0;
		/// <summary>
		/// Live count carried across a disable and enable: it holds the objects still alive when
		/// the spawner stopped, and every end event lowers it too so the carried value stays
		/// current.
		/// </summary>
		private int				m_liveSpawnedObjectsCounterOffset = 0;
		private List<GameObject> m_spawnedObjectList = new List<GameObject>();

		/// <summary>
		/// Set the incumbent SpawnerWave.
		/// </summary>
		public void SetSpawnerWaveOwner(SpawnerWave spawnerWaveOwner)
		{
			m_spawnerWaveOwner = spawnerWaveOwner;
		}

		public void OnEndEvent(EventParameters parameters)
		{
			// Both counters drop together, so an object ending after the spawner was disabled is
			// still subtracted from the value restored in ResetSpawner.
			--m_liveSpawnedObjectsCounter;
			--m_liveSpawnedObjectsCounterOffset;
		}

		/// <summary>
		/// Drop an object that a spawner has taken again from the pool, so that this spawner
		/// neither counts nor deactivates it.
		/// </summary>
		public void ForgetSpawnedObject(GameObject spawnedObject)
		{
			m_spawnedObjectList.Remove(spawnedObject);
		}

		/// <summary>
		/// Deactivate the spawner.
		/// </summary>
		public void Deactivate()
		{
			// Cleared before the list is emptied because deactivated objects no longer count as
			// live for the next enable.
			enabled = false;
			m_liveSpawnedObjectsCounterOffset = 0;

			for (int i = 0; i < m_spawnedObjectList.Count; ++i)
			{
				GameObject spawnable = m_spawnedObjectList[i];
				if (spawnable != null)
				{
					m_spawnedObjectList[i].SetActive(false);
					ISpawnable iSpawnable = GetISpawnableObject(m_spawnedObjectList[i]);
					// Unsubscribing here keeps a pooled object reused by another spawner from
					// decrementing this spawner's counters.
					iSpawnable.UnsubscribeFromEndEvent(this);
				}
			}
			m_spawnedObjectList.Clear();
		}

		/// <summary>
		/// Finalize the dependencies known at runtime.
		/// </summary>
		private void LoadCallback()
		{
			m_LoadComplete = true;
			LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
		}

		/// <summary>
		/// Return the number of active spawned object.
		/// </summary>
		public int GetLiveSpawnedObjectsCount()
		{
			return m_liveSpawnedObjectsCounter;
		}

		/// <summary>
		/// Return the number of enabled spawned object.
		/// </summary>
		public int GetActiveSpawnedObjectsCount()
		{
			int activeSpawnedObjects = 0;
			for (int i = 0; i < m_spawnedObjectList.Count; ++i)
			{
				activeSpawnedObjects += m_spawnedObjectList[i].activeSelf ? 1 : 0;
			}
			return activeSpawnedObjects;
		}

		/// <summary>
		/// Add or update some specific component capability.
		/// </summary>
		protected virtual void ConfigureSpawnableObject(GameObject spawnableObject)
		{
		}

		/// <summary>
		/// Subclasses must override this; Update and Deactivate call members on the result without
		/// a null check.
		/// </summary>
		protected virtual ISpawnable GetISpawnableObject(GameObject spawnableObject)
		{
			return null;
		}

		private void Awake()
		{
			// Stays disabled until a SpawnerWave enables it; Update also waits for the level load
			// callback.
			enabled = false;
			LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
		}

		private void OnEnable()
		{
			ResetSpawner();
		}

		private void OnDisable()
		{
			// Snapshot of the objects still alive, restored as the starting live count on the next
			// enable.
			m_liveSpawnedObjectsCounterOffset = m_liveSpawnedObjectsCounter;
		}

		private void OnDestroy()
		{
			LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
		}

		private void Start()
		{
			m_spawnerSystem = SpawnerSystem.Instance;

			// Compute the spawn area according to the box collider size.
			BoxCollider2D spawnArea = GetComponent<BoxCollider2D>();
			if (spawnArea)
			{
				// Area is centred on the transform, e.g. a 4 by 2 collider gives offsets in [-2,
				// 2] and [-1, 1].
				m_halfSizeSpawnArea = spawnArea.size * 0.5f;
			}
		}

		private void Update()
		{
			//
			// The spawner is controlled by a SpawnerWave owner thus this update logic is skipped if this owner is paused.
			//
			if ((m_spawnerWaveOwner != null) && (m_spawnerWaveOwner.IsPaused))
			{
				return;
			}

			//
			// wait until everything is ready
			//

			if (!m_LoadComplete)
			{
				return;
			}

			//
			// update the object spawn offset timer
			//

			m_spawnDelay -= Time.deltaTime;

			//
			// create a spawnable object.
			//

			if (m_spawnDelay <= 0.0f)
			{
				// reset the timer
				m_spawnDelay = SpawnDelay;

				// query the next available object
				GameObject object_to_spawn = m_spawnerSystem.GetSpawnableObject(SpawnableObjectId);

				// if a pool was found
				if (object_to_spawn != null)
				{
					// activate it
					object_to_spawn.SetActive(true);

					// update the attributes of its components
					ConfigureSpawnableObject(object_to_spawn);

					// get the next Z offset
					float zOffset = m_spawnerSystem.GetNextZOffset();

					// set the position of the new object
					// Note: This object will be ordered according to its (X,Y,Z) component.
					//       By adding a small offset to its z position, we make sure that the new object will be the last rendered.
					object_to_spawn.transform.position = this.transform.position + new Vector3(
						UnityEngine.Random.Range(-m_halfSizeSpawnArea.x, m_halfSizeSpawnArea.x),
						UnityEngine.Random.Range(-m_halfSizeSpawnArea.y, m_halfSizeSpawnArea.y),
						zOffset);

					// retrieve or compute a random angle in the rangle
					float randomAngle = UnityEngine.Random.Range(SpawnAngleMin, SpawnAngleMax);

					// compute the direction of the object according to the angle range
					Vector2 spawnDirection = Quaternion.Euler(0, 0, randomAngle) * Vector2.right;

					// retrieve or compute a random strength in the rangle
					float randomSpawnForce = UnityEngine.Random.Range(SpawnStrengthMin, SpawnStrengthMax);

					// apply the force to the direction
					spawnDirection *= randomSpawnForce;

					// Subscribed before the counters rise so every spawned object later reports
					// its end event to this spawner.
					ISpawnable spawnObject = GetISpawnableObject(object_to_spawn);
					spawnObject.SubscribeToEndEvent(this);

					// launch the spawnable object
					Rigidbody2D rb = spawnObject.RigidBody;
					// The direction is the unit vector rotated by the angle in degrees and scaled
					// by the force, e.g. 90 degrees and 5 give an impulse of (0, 5).
					rb.AddForce(spawnDirection, ForceMode2D.Impulse);

					// increment the spawned objects counter
					++m_spawnedObjectsCounter;
					// increment the spawned objects active counter
					++m_liveSpawnedObjectsCounter;

					// save the object in the spawned objects list
					m_spawnedObjectList.Add(object_to_spawn);

					// Only sent when the pool returned an object, so failed spawns neither count
					// nor fire the event.
					spawnEvent.SendSpawnEvent();
				}
			}

			//
			// Give the control to the next spawner once all the objects have been spawned.
			//
			if (m_spawnedObjectsCounter == SpawnNumber)
			{
				// Equality test: the counter rises by one per spawn, so this fires exactly once
				// per enable; a spawner without a wave owner fails here.
				m_spawnerWaveOwner.StartNextSpawner();
				enabled = false;
			}
		}

		/// <summary>
		/// Reset spawner counters.
		/// </summary>
		private void ResetSpawner()
		{
			m_spawnDelay = 0.0f;
			m_spawnedObjectsCounter = 0;
			// Starts from the carried live count instead of zero so objects still alive from a
			// previous run are counted.
			m_liveSpawnedObjectsCounter = m_liveSpawnedObjectsCounterOffset;
		}
	}
}
