/*
 * Spawns an enemy paired with a shield under one spawned root. Both are found as children through
 * their reset controllers. The enemy gets the full standard treatment with an EnemySpawnerConfig,
 * while the shield is only unsubscribed, reset and realigned. The enemy's GameObject is remembered
 * so that GetISpawnableObject returns the enemy's Character, which requires
 * ConfigureSpawnableObject to have run first.
 */
using UnityEngine;

namespace Storybook
{
    public class ProtectedEnemySpawner : Spawner
    {
        public EnemySpawnerUtils.EnemySpawnerConfig spawnerConfig;

        /// <summary>
        /// Set by ConfigureSpawnableObject and null before its first call.
        /// </summary>
        private GameObject m_enemy;

        protected override void ConfigureSpawnableObject(GameObject spawnableObject)
        {
            // Configure enemy
            EnemyCharacterResetController enemyResetController = spawnableObject.GetComponentInChildren<EnemyCharacterResetController>();
            EnemySpawnerUtils.ResetEventObserver(enemyResetController.EventObserver);
            enemyResetController.ExecuteReset();
            m_enemy = enemyResetController.gameObject;
            EnemySpawnerUtils.ConfigureEnemy(m_enemy, spawnerConfig);
            EnemySpawnerUtils.ResetLocalPosition(m_enemy);
            EnemySpawnerUtils.ResetLocalRotation(m_enemy);

            // Configure shield
            ShieldCharacterResetController shieldResetController = spawnableObject.GetComponentInChildren<ShieldCharacterResetController>();
            EnemySpawnerUtils.ResetEventObserver(shieldResetController.eventObserver);
            shieldResetController.ExecuteReset();
            // The shield is realigned to its own parent, separately from the enemy.
            EnemySpawnerUtils.ResetLocalPosition(shieldResetController.gameObject);
            EnemySpawnerUtils.ResetLocalRotation(shieldResetController.gameObject);
        }

        protected override ISpawnable GetISpawnableObject(GameObject spawnableObject)
        {
            // Uses the enemy child, not the spawned root.
            return m_enemy.GetComponent<Character>();
        }

    } // ProtectedEnemySpawner.

} // Storybook
