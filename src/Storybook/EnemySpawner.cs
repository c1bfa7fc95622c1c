/*
 * Spawns standard enemies and prepares each one in a fixed order. It clears the observer's
 * subscription flags, runs the reset controller, fills the FSMs from the EnemySpawnerConfig, and
 * then zeroes local x/y and rotation. The spawned object's Character component serves as its
 * ISpawnable.
 */
using UnityEngine;

namespace Storybook
{
    public class EnemySpawner : Spawner
    {
        public EnemySpawnerUtils.EnemySpawnerConfig spawnerConfig;

        protected override void ConfigureSpawnableObject(GameObject spawnableObject)
        {
            EnemyCharacterResetController resetController = spawnableObject.GetComponent<EnemyCharacterResetController>();
            EnemySpawnerUtils.ResetEventObserver(resetController.EventObserver);
            resetController.ExecuteReset();
            EnemySpawnerUtils.ConfigureEnemy(spawnableObject, spawnerConfig);
            EnemySpawnerUtils.ResetLocalPosition(spawnableObject);
            EnemySpawnerUtils.ResetLocalRotation(spawnableObject);
        }

        protected override ISpawnable GetISpawnableObject(GameObject spawnableObject)
        {
            return spawnableObject.GetComponent<Character>();
        }

    } // EnemySpawner

} // Storybook
