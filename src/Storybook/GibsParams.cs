using HutongGames.PlayMaker;
using System;
using UnityEngine;

namespace Storybook
{
    // Params that describe a gib to be spawned
	[Serializable]
	public class GibsParams
	{
        // If not null the transform will be used as start
        [Note("If not null the transform will be used as start")]
		public Transform startTransform;

        // Min spawn angle, in degrees
        [Note("Min spawn angle, in degrees")]
        public float minSpawnAngle = 30.0f;

        // Max spawn angle, in degrees
        [Note("Max spawn angle, in degrees")]
		public float maxSpawnAngle = 150.0f;

        // Min speed
        [Note("Min Spawn Speed")]
		public float minSpeed = 10.0f;

        // Max speed
        [Note("Max Spawn Speed")]
		public float maxSpeed = 10.0f;

        // Duration
        [Note("Time after the gib will be deactivated.")]
		public float duration = 10.0f;

		/// <summary>
		/// Starts with an empty id; SetGibPrefabName fills it in, and the Animator usage tag stays
		/// as set here.
		/// </summary>
		[HideInInspector]
		public ObjectId mToSpawn = new ObjectId (string.Empty, ObjectId.Usage.Animator);

		/// <summary>
		/// Returns the stored instance itself, so callers see later SetGibPrefabName changes.
		/// </summary>
		public ObjectId GetPrefabObjectId()
		{
			return mToSpawn;
		}

		public void SetGibPrefabName(string prefabName)
		{
			mToSpawn.SetId (prefabName);
		}
	}
}
