/*
 * Static helpers that fit a freshly reset enemy instance to its placement. Each spawner calls the
 * ConfigureEnemy overload that matches its config type, between resetting the enemy and zeroing
 * its local transform. The standard and flying overloads write scene references from a config
 * component into PlayMaker FSM variables found by name. They follow GameObject variables on a
 * coordinator FSM to reach the FSMs of the behaviour objects. The generic overload instead copies
 * values by cached index from a template prepared by GenericEnemyConfig, so it depends on that
 * component's Start having run.
 */
using HutongGames.PlayMaker;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class EnemySpawnerUtils
    {
        /// <summary>
        /// Serialized on each spawner: the EnemyConfig to apply, plus the FSM variable names used
        /// to find each slot. The defaults must match the variable names in the enemy prefab's FSMs
        /// or the lookups miss.
        /// </summary>
        [System.Serializable]
        public class EnemySpawnerConfig
        {
            public EnemyConfig enemyConfigReference = null;

            /// <summary>
            /// Looked up on the coordinator FSM; receives EnemyConfig.SearchArea.
            /// </summary>
            public string searchingArea = "Searching Area";
            /// <summary>
            /// Coordinator GameObject variable pointing at the object whose FSM holds the attack
            /// area variable.
            /// </summary>
            public string attackGameObject = "AttackGameObject";
            /// <summary>
            /// Looked up on that attack FSM, not on the coordinator.
            /// </summary>
            public string attackArea = "Attack Area";
            /// <summary>
            /// Coordinator GameObject variable pointing at the object that carries the patrol
            /// PlayMakerArrayListProxy.
            /// </summary>
            public string patrolGameObject = "PatrolGameObject";
        }

        /// <summary>
        /// Does nothing when no EnemyConfig is assigned, and stops after one warning if the enemy
        /// root has no PlayMakerFSM. Otherwise it makes three writes, each guarded separately: the
        /// search area into the coordinator FSM, the attack area into the FSM of the coordinator's
        /// attack GameObject, and the patrol points into the proxy on the coordinator's patrol
        /// GameObject.
        /// </summary>
        public static void ConfigureEnemy(GameObject enemy, EnemySpawnerConfig enemySpawnerConfig)
        {
            EnemyConfig enemyConfig = enemySpawnerConfig.enemyConfigReference;
            if (enemyConfig != null)
            {
                // Configure characterCoordinator
                PlayMakerFSM coordinatorPlayMakerFSM = enemy.GetComponent<PlayMakerFSM>();
                // Analysis coordinatorFSM
                if (coordinatorPlayMakerFSM == null)
                {
                    Debug.LogWarning("EnemySpawnerUtils: can't find coordinator FSM component.");
                    return;
                }

                // Set searchingArea
                FsmGameObject fsmGameObject_searchingArea = coordinatorPlayMakerFSM.FsmVariables.FindFsmGameObject(enemySpawnerConfig.searchingArea); // Searching Area
                if (fsmGameObject_searchingArea != null)
                {
                    // The config's SearchArea is assigned as is, so an unset area sets the FSM
                    // variable to null.
                    fsmGameObject_searchingArea.Value = enemyConfig.SearchArea;
                }
                else
                {
                    Debug.LogWarning("EnemySpawnerUtils: variable + " + enemySpawnerConfig.searchingArea + " is null.");
                }

                // Set attack area on the attack FSM
                FsmGameObject fsmGameObject_attackBehaviour = coordinatorPlayMakerFSM.FsmVariables.FindFsmGameObject(enemySpawnerConfig.attackGameObject); // AttackGameObject
                // The coordinator only stores which GameObject runs the attack behaviour, so the
                // attack area is written to that object's own FSM.
                if (fsmGameObject_attackBehaviour.Value != null)
                {
                    PlayMakerFSM attackPlayMakerFSM = fsmGameObject_attackBehaviour.Value.GetComponent<PlayMakerFSM>();
                    if (attackPlayMakerFSM != null)
                    {
                        FsmGameObject fsmGameObject_attackArea = attackPlayMakerFSM.FsmVariables.FindFsmGameObject(enemySpawnerConfig.attackArea); // Attack Area
                        fsmGameObject_attackArea.Value = enemyConfig.AttackArea;
                    }
                    else
                    {
                        Debug.LogWarning("EnemySpawnerUtils: can't find attack FSM component.");
                    }
                }
                else
                {
                    Debug.LogWarning("EnemySpawnerUtils: variable + " + enemySpawnerConfig.attackGameObject + " is null.");
                }

                // Set patrolGameObject
                FsmGameObject fsmGameObject_patrolGameObject = coordinatorPlayMakerFSM.FsmVariables.FindFsmGameObject(enemySpawnerConfig.patrolGameObject); // PatrolGameObject
                if (fsmGameObject_patrolGameObject.Value != null)
                {
                    // The patrol holder's PlayMakerArrayListProxy preFillCount gives the number of
                    // patrol slots the prefab has.
                    PlayMakerArrayListProxy proxyPatrol = fsmGameObject_patrolGameObject.Value.GetComponent<PlayMakerArrayListProxy>();

                    // This warning fires whenever the two counts differ, in either direction, and
                    // the copy below runs regardless.
                    if (proxyPatrol.preFillCount != enemyConfig.PatrolPointList.Count)
                    {
                        Debug.LogWarning("EnemySpawnerUtils: in the EnemyConfig are defined more patrol points than supported by the Enemy prefab. Create a new Enemy prefab with the correct patrol points count.");
                    }
                    // Copies min(preFillCount, list count) entries. Example: preFillCount 4 with 6
                    // configured points copies indices 0 to 3 and ignores points 4 and 5;
                    // preFillCount 4 with 3 points copies 0 to 2 and leaves slot 3 as it was.
                    for (int index = 0; index < proxyPatrol.preFillCount && index < enemyConfig.PatrolPointList.Count; index++)
                    {
                        proxyPatrol.Set(index, enemyConfig.PatrolPointList[index], "GameObject");
                    }
                }
                else
                {
                    Debug.LogWarning("EnemySpawnerUtils: variable + " + enemySpawnerConfig.patrolGameObject + " is null.");
                }
            }
        }

        /// <summary>
        /// FSM variable names for the flying overload. The search area and the patrol and attack
        /// GameObject names are looked up on the coordinator FSM. The path name is looked up on the
        /// patrol FSM, and the chasing height, its two offsets and the attack area on the attack
        /// FSM.
        /// </summary>
        [System.Serializable]
        public class FlyingEnemySpawnerConfig
        {
            public FlyingEnemyConfig flyingEnemyConfigReference = null;
            public string searchingAreaFSMVar = "Searching Area";
            public string patrolFSMGameObject = "PatrolGameObject";
            public string pathFSMVar = "PathGameObject";
            public string attackFSMGameObject = "AttackGameObject";
            public string chasingHeightFSMVar = "ChasingHeightGameObject";
            public string chasingHeightOffsetMinFSMVar = "ChasingHeightOffsetMin";
            public string chasingHeightOffsetMaxFSMVar = "ChasingHeightOffsetMax";
            public string attackAreaFSMVar = "Attack Area";
        }

        /// <summary>
        /// Has the same early exits as the standard overload. It writes the search area into the
        /// coordinator and the path into the FSM of the coordinator's patrol GameObject. Into the
        /// FSM of the attack GameObject it writes the chasing-height object, the two offset floats
        /// and the attack area. The patrol and attack steps are independent: when one logs a
        /// warning, the other still runs.
        /// </summary>
        public static void ConfigureEnemy(GameObject flyingEnemy, FlyingEnemySpawnerConfig flyingEnemySpawnerConfig)
        {
            FlyingEnemyConfig flyingEnemyConfig = flyingEnemySpawnerConfig.flyingEnemyConfigReference;
            if (flyingEnemyConfig != null)
            {
                // Configure characterCoordinator
                PlayMakerFSM coordinatorPlayMakerFSM = flyingEnemy.GetComponent<PlayMakerFSM>();
                // Analysis coordinatorFSM
                if (coordinatorPlayMakerFSM == null)
                {
                    Debug.LogWarning("FlyingEnemySpawnerUtils: can't find coordinator FSM component.");
                    return;
                }

                // Set searchingArea
                FsmGameObject fsmGameObject_searchingArea = coordinatorPlayMakerFSM.FsmVariables.FindFsmGameObject(flyingEnemySpawnerConfig.searchingAreaFSMVar); // Searching Area
                if (fsmGameObject_searchingArea != null)
                {
                    // searchingArea is the FlyingEnemyConfig field, distinct from
                    // searchingAreaFSMVar, which only names the FSM variable.
                    fsmGameObject_searchingArea.Value = flyingEnemyConfig.searchingArea;
                }
                else
                {
                    Debug.LogWarning("FlyingEnemySpawnerUtils: variable + " + flyingEnemySpawnerConfig.searchingAreaFSMVar + " is null.");
                }

                // Set patrol path on the patrol FSM
                FsmGameObject fsmGameObject_patrolBehaviour = coordinatorPlayMakerFSM.FsmVariables.FindFsmGameObject(flyingEnemySpawnerConfig.patrolFSMGameObject);
                // The patrol FSM is reached the same way as the attack FSM, through a GameObject
                // variable on the coordinator.
                if (fsmGameObject_patrolBehaviour.Value != null)
                {
                    PlayMakerFSM patrolPlayMakerFSM = fsmGameObject_patrolBehaviour.Value.GetComponent<PlayMakerFSM>();
                    if (patrolPlayMakerFSM != null)
                    {
                        FsmGameObject fsmGameObject_pathGameObject = patrolPlayMakerFSM.FsmVariables.FindFsmGameObject(flyingEnemySpawnerConfig.pathFSMVar);
                        fsmGameObject_pathGameObject.Value = flyingEnemyConfig.path;
                    }
                    else
                    {
                        Debug.LogWarning("FlyingEnemySpawnerUtils: can't find patrol FSM component.");
                    }
                }
                else
                {
                    Debug.LogWarning("FlyingEnemySpawnerUtils: variable + " + flyingEnemySpawnerConfig.patrolFSMGameObject + " is null.");
                }

                // Set attackGameObject
                FsmGameObject fsmGameObject_attackGameObject = coordinatorPlayMakerFSM.FsmVariables.FindFsmGameObject(flyingEnemySpawnerConfig.attackFSMGameObject);
                if (fsmGameObject_attackGameObject.Value != null)
                {
                    PlayMakerFSM attackPlayMakerFSM = fsmGameObject_attackGameObject.Value.GetComponent<PlayMakerFSM>();
                    if (attackPlayMakerFSM != null)
                    {
                        // Set chasing height and chasing height offset values.
                        FsmGameObject fsmGameObject_chasingHeight = attackPlayMakerFSM.FsmVariables.FindFsmGameObject(flyingEnemySpawnerConfig.chasingHeightFSMVar);
                        fsmGameObject_chasingHeight.Value = flyingEnemyConfig.chasingHeight;

                        // The offsets are found with FindFsmFloat, so these names must belong to
                        // float variables on the attack FSM, not GameObject ones.
                        FsmFloat fsmFloat_chasingHeightOffsetMin = attackPlayMakerFSM.FsmVariables.FindFsmFloat(flyingEnemySpawnerConfig.chasingHeightOffsetMinFSMVar);
                        fsmFloat_chasingHeightOffsetMin.Value = flyingEnemyConfig.chasingHeightOffsetMin;

                        FsmFloat fsmFloat_chasingHeightOffsetMax = attackPlayMakerFSM.FsmVariables.FindFsmFloat(flyingEnemySpawnerConfig.chasingHeightOffsetMaxFSMVar);
                        fsmFloat_chasingHeightOffsetMax.Value = flyingEnemyConfig.chasingHeightOffsetMax;

                        // Set attack area
                        FsmGameObject fsmGameObject_attackArea = attackPlayMakerFSM.FsmVariables.FindFsmGameObject(flyingEnemySpawnerConfig.attackAreaFSMVar); // AttackArea
                        fsmGameObject_attackArea.Value = flyingEnemyConfig.attackArea;
                    }
                    else
                    {
                        Debug.LogWarning("EnemySpawnerUtils: can't find attack FSM component.");
                    }
                }
                else
                {
                    Debug.LogWarning("EnemySpawnerUtils: variable + " + flyingEnemySpawnerConfig.attackFSMGameObject + " is null.");
                }
            }
        }

        /// <summary>
        /// Holds only a reference: every name and index lives on the GenericEnemyConfig, which
        /// resolves them once in its Start.
        /// </summary>
        [System.Serializable]
        public class GenericEnemySpawnerConfig
        {
            public GenericEnemyConfig genericEnemyConfigReference = null;
        }

        /// <summary>
        /// Copies values from the template into the spawned enemy by position, not by name. The
        /// FSM, variable and proxy indices were resolved on the template's GetComponentsInChildren
        /// arrays and are reused directly on the enemy's arrays. They only line up if the enemy has
        /// the same hierarchy and component order as the template. Only listed variables and
        /// proxies are touched, and everything else keeps its current value.
        /// </summary>
        public static void ConfigureEnemy(GameObject enemy, GenericEnemySpawnerConfig genericEnemySpawnerConfig)
        {
            PlayMakerFSM[] enemyFSMArray = enemy.GetComponentsInChildren<PlayMakerFSM>();
            PlayMakerFSM[] templateFSMArray = genericEnemySpawnerConfig.genericEnemyConfigReference.CachedFSMArray;
            List<GenericEnemyConfig.OptimizedFsmData> fsmDataList = genericEnemySpawnerConfig.genericEnemyConfigReference.FSMDataList;

            foreach (GenericEnemyConfig.OptimizedFsmData fsmData in fsmDataList)
            {
                NamedVariable[] enemyFSMVariables = enemyFSMArray[fsmData.fsmIndex].FsmVariables.GetAllNamedVariables();
                NamedVariable[] templateFSMVariables = templateFSMArray[fsmData.fsmIndex].FsmVariables.GetAllNamedVariables();

                foreach (int varIndex in fsmData.varIndexList)
                {
                    // RawValue is the untyped value, so one assignment serves every variable type.
                    enemyFSMVariables[varIndex].RawValue = templateFSMVariables[varIndex].RawValue;
                }
            }

            PlayMakerArrayListProxy[] enemyProxyArray = enemy.GetComponentsInChildren<PlayMakerArrayListProxy>();
            PlayMakerArrayListProxy[] templateProxyArray = genericEnemySpawnerConfig.genericEnemyConfigReference.CachedArrayListProxyArray;
            List<int> enemyProxyIndexList = genericEnemySpawnerConfig.genericEnemyConfigReference.ArrayListProxyList;

            foreach (int enemyProxyIndex in enemyProxyIndexList)
            {
                PlayMakerArrayListProxy enemyProxy = enemyProxyArray[enemyProxyIndex];
                // Size before copying; it decides whether each template element overwrites an
                // existing slot or is appended.
                int prevEnemyProxySize = enemyProxy._arrayList.Count;
                PlayMakerArrayListProxy templateProxy = templateProxyArray[enemyProxyIndex];

                // Copy the stored list size and elements
                for (int i = 0; i < templateProxy._arrayList.Count; ++i)
                {
                    // Example: enemy list of 2 and template of 4. Indices 0 and 1 are overwritten,
                    // 2 and 3 are appended, and no removal follows.
                    if (i < prevEnemyProxySize)
                    {
                        enemyProxy._arrayList[i] = templateProxy._arrayList[i];
                    }
                    else
                    {
                        enemyProxy._arrayList.Add(templateProxy._arrayList[i]);
                    }
                }
                // Remove extra elements
                prevEnemyProxySize = enemyProxy._arrayList.Count;
                int templateProxySize = templateProxy._arrayList.Count;
                // Example: enemy list of 5 and template of 3. Indices 0 to 2 are overwritten,
                // nothing is appended, and RemoveRange(3, 2) trims the count from 5 to 3.
                // Afterwards the enemy list matches the template in length and order.
                if (prevEnemyProxySize != templateProxySize)
                {
                    enemyProxy._arrayList.RemoveRange(templateProxySize, prevEnemyProxySize - templateProxySize);
                }
            }

            // Only the first HealerBehaviour found under the enemy is configured, and enemies
            // without one skip this step.
            HealerBehaviour healerBehaviour = enemy.GetComponentInChildren<HealerBehaviour>();
            if (healerBehaviour != null)
            {
                HealerBehaviour templateHealerBehaviour = genericEnemySpawnerConfig.genericEnemyConfigReference.CachedHealerBehaviour;
                healerBehaviour.healingArea = templateHealerBehaviour.healingArea;
            }
        }

        public static void ConfigureShield(GameObject shield, GameObject protectedEnemy)
        {

        }

        /// <summary>
        /// Turns off the four checkpoint and quick-respawn subscription flags; every spawner shown
        /// calls it right before ExecuteReset, so the flags are already off when the reset runs.
        /// </summary>
        public static void ResetEventObserver(GameEventObserver gameEventObserver)
        {
            gameEventObserver.subscribeToCheckPointActivation = false;
            gameEventObserver.subscribeToCheckPointRespawn = false;
            gameEventObserver.subscribeToQuickRespawnActivation = false;
            gameEventObserver.subscribeToQuickRespawnRespawn = false;
        }

        /// <summary>
        /// Zeroes only x and y of the local position and keeps z. Example: (3, -2, 5) becomes (0,
        /// 0, 5).
        /// </summary>
        public static void ResetLocalPosition(GameObject enemy)
        {
            Vector3 position = enemy.transform.localPosition;
            position.x = 0.0f;
            position.y = 0.0f;
            enemy.transform.localPosition = position;
        }

        /// <summary>
        /// Identity local rotation aligns the object with its parent.
        /// </summary>
        public static void ResetLocalRotation(GameObject enemy)
        {
            enemy.transform.localRotation = Quaternion.identity;
        }
    } // EnemySpawnerUtils.

} // Storybook
