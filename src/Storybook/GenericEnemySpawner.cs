/*
 * Spawns generic enemies in the same order as the other spawners: clear observer subscription
 * flags, run the reset controller, copy template values through the GenericEnemySpawnerConfig,
 * then zero local x/y and rotation. The Character component serves as the ISpawnable.
 */
using UnityEngine;

namespace Storybook
{
    public class GenericEnemySpawner : Spawner
    {
        public EnemySpawnerUtils.GenericEnemySpawnerConfig spawnerConfig;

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

    } // GenericEnemySpawner.

} // Storybook
