/*
 * Prepares a template enemy so that generic spawners can copy selected values from it. At Start it
 * turns the configured FSM, variable and array list proxy names into indices into the template's
 * GetComponentsInChildren arrays. It then caches those arrays and the template's HealerBehaviour,
 * and deactivates the template. EnemySpawnerUtils' generic ConfigureEnemy reuses these indices on
 * each spawned enemy's own arrays, so spawned enemies must share the template's hierarchy order.
 * Names that don't resolve are logged as errors and left out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
    public class GenericEnemyConfig : MonoBehaviour
    {
        /// <summary>
        /// Source of every copied value; it is deactivated once caching finishes.
        /// </summary>
        [SerializeField] private GameObject enemyTemplate = null;

        /// <summary>
        /// Which FSMs, matched by FsmName, and which of their variables, matched by display name,
        /// to copy.
        /// </summary>
        [SerializeField] private List<FSMData> fsmDataList = null;

        /// <summary>
        /// Proxies to copy, matched against PlayMakerArrayListProxy.referenceName.
        /// </summary>
        [SerializeField] private List<string> arrayListProxyNameList = null;

        private PlayMakerFSM[] m_cachedFSMArray;
        private PlayMakerArrayListProxy[] m_cachedArrayListProxyArray;
        private HealerBehaviour m_cachedHealerBehaviour;

        [Serializable]
        private struct FSMData
        {
            public string fsmName;
            public List<string> varNameList;
        }

        /// <summary>
        /// Resolved form of FSMData: fsmIndex points into CachedFSMArray, and varIndexList points
        /// into that FSM's GetAllNamedVariables array.
        /// </summary>
        public class OptimizedFsmData
        {
            public int fsmIndex;
            public List<int> varIndexList = new List<int>();
        }

        private List<OptimizedFsmData> m_fsmDataList = new List<OptimizedFsmData>();
        private List<int> m_arrayListProxyList = new List<int>();

        /// <summary>
        /// These arrays are null until Start has run, and the two index lists stay empty until
        /// then.
        /// </summary>
        public PlayMakerFSM[] CachedFSMArray { get { return m_cachedFSMArray; } }
        public PlayMakerArrayListProxy[] CachedArrayListProxyArray { get { return m_cachedArrayListProxyArray; } }
        public HealerBehaviour CachedHealerBehaviour { get { return m_cachedHealerBehaviour; } }
        public List<OptimizedFsmData> FSMDataList { get { return m_fsmDataList; } }
        public List<int> ArrayListProxyList { get { return m_arrayListProxyList; } }

        private void Start()
        {
            CacheOptimizedData();
        }

        private void CacheOptimizedData()
        {
            // FSMData / OptimizedFsmData
            m_cachedFSMArray = enemyTemplate.GetComponentsInChildren<PlayMakerFSM>();
            for (int fsmIndex = 0; fsmIndex < fsmDataList.Count; ++fsmIndex)
            {
                FSMData fsmData = fsmDataList[fsmIndex];
                // FindIndex takes the first match, so FSMs with duplicate names under the template
                // resolve to the same index.
                int cachedFsmIndex = Array.FindIndex(m_cachedFSMArray, (o) => o.FsmName == fsmData.fsmName);
                
                if (cachedFsmIndex >= 0)
                {
                    OptimizedFsmData optimizedFsmData = new OptimizedFsmData();
                    optimizedFsmData.fsmIndex = cachedFsmIndex;
                    PlayMakerFSM fsm = m_cachedFSMArray[cachedFsmIndex];
                    NamedVariable[] fsmNamedVariables = fsm.FsmVariables.GetAllNamedVariables();
                    bool fsmAdded = false;

                    for (int varIndex = 0; varIndex < fsmData.varNameList.Count; ++varIndex)
                    {
                        string varName = fsmData.varNameList[varIndex];
                        // Example: variable names [p, q], where the FSM's named variables hold p
                        // at 0 and q at 3, give varIndexList [0, 3].
                        int cachedFsmVarIndex = Array.FindIndex(fsmNamedVariables, (o) => o.GetDisplayName() == varName);
                        if (cachedFsmVarIndex >= 0)
                        {
                            optimizedFsmData.varIndexList.Add(cachedFsmVarIndex);
                            fsmAdded = true;
                        }
                        else
                        {
                            Debug.LogErrorFormat("GenericEnemyConfig: can't find FSM variable {0} in FSM {1}.", varName, fsmData.fsmName);
                        }
                    }

                    // An FSM whose listed variables all failed to resolve is left out rather than
                    // added with an empty index list.
                    if (fsmAdded)
                    {
                        m_fsmDataList.Add(optimizedFsmData);
                    }
                }
                else
                {
                    Debug.LogErrorFormat("GenericEnemyConfig: can't find FSM {0} in enemy template {1}.", fsmData.fsmName, enemyTemplate.name);
                }
            }

            // ArrayListProxyData
            m_cachedArrayListProxyArray = enemyTemplate.GetComponentsInChildren<PlayMakerArrayListProxy>();
            for (int proxyIndex = 0; proxyIndex < arrayListProxyNameList.Count; ++proxyIndex)
            {
                string arrayListProxyName = arrayListProxyNameList[proxyIndex];
                int cachedArrayListProxyIndex = Array.FindIndex(m_cachedArrayListProxyArray, (o) => o.referenceName == arrayListProxyName);
                if (cachedArrayListProxyIndex >= 0)
                {
                    PlayMakerArrayListProxy arrayListProxy = m_cachedArrayListProxyArray[cachedArrayListProxyIndex];
                    // Only the index is stored; the generic ConfigureEnemy reads the enemy's proxy
                    // at the same position.
                    m_arrayListProxyList.Add(cachedArrayListProxyIndex);
                }
                else
                {
                    Debug.LogErrorFormat("GenericEnemyConfig: can't find ArrayListProxy {0} in enemy template {1}.", arrayListProxyName, enemyTemplate.name);
                }
            }

            // HealerBehaviour
            m_cachedHealerBehaviour = enemyTemplate.GetComponentInChildren<HealerBehaviour>();

            // Deactivated only after caching; the cached component references remain readable for
            // copying.
            enemyTemplate.SetActive(false);
        }
    }

} // Storybook
