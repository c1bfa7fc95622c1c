/*
 * Picks a random enemy of a character from the enemies the character group manager reports,
 * limited to enemies whose Collider2D touches an area trigger collider. It stores that enemy and,
 * optionally, the per-axis absolute offset to it. Candidates are collected as dictionary keys into
 * a reused list, and one key is drawn with UnityEngine.Random. Components are cached per
 * GameObject by UpdateChache. With waitEnemyFound set, the action keeps searching each update
 * until a candidate exists and then finishes.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Enemies")]
    [Tooltip("Finds a random enemy to the specified within a trigger area.")]
    public class GetRandomEnemy : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The GameObject with the Character Component. Used to store the distance from the randomly selected enemy.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("If checked, ignores the object that owns this FSM.")]
        public FsmBool ignoreOwner;
        [Tooltip("Object to use to limit the searching area")]
        public FsmGameObject areaTriggerGO;

        [UIHint(UIHint.Variable)]
        [Tooltip("Store the random enemy object.")]
        public FsmGameObject storeObject;

        [UIHint(UIHint.Variable)]
        [Tooltip("Store the distance vector to the randomly selected enemy object.")]
        public FsmVector3 storeDistance;

        [Tooltip("Repeat every frame")]
        public bool everyFrame;

        /// <summary>
        /// Reset does not touch this flag, so it keeps its initializer value of true unless changed
        /// in the inspector.
        /// </summary>
        [Tooltip("If true this action will finish when at least one enemy is found")]
        public bool waitEnemyFound = true;

        #region variables
        private Character m_characterComponent;
        private GameObject m_cachedCharaGO;

        private Collider2D m_areaTrigger;
        private GameObject m_cachedAreaTriggerGO;

        private List<int> m_enemiesKeys = new List<int>();
        #endregion


        public override void Reset()
        {
            areaTriggerGO = null;
            gameObject = null;
            everyFrame = false;
            ignoreOwner = true;
            storeObject = null;
            storeDistance = null;
        }

        public override void OnEnter()
        {
            DoGetRandomEnemy();

            // Finishing on entry requires both flags to be off. With waitEnemyFound on, the action
            // stays active and OnUpdate retries until an enemy is picked. With only everyFrame on,
            // it keeps drawing a new random enemy every frame.
            if (!everyFrame && !waitEnemyFound)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetRandomEnemy();
        }

        private void DoGetRandomEnemy()
        {
            GameObject ownerGo = gameObject.OwnerOption != OwnerDefaultOption.UseOwner ? gameObject.GameObject.Value : Owner;
            UpdateChache<Character>(ownerGo, ref m_cachedCharaGO, ref m_characterComponent);
            if (m_characterComponent != null)
            {
                UpdateChache<Collider2D>(areaTriggerGO.Value, ref m_cachedAreaTriggerGO, ref m_areaTrigger);
                if (m_areaTrigger != null)
                {
                    Dictionary<int, Character> enemiesSet = Character.CharacterGroupManager.GetTargetEnemySet(m_characterComponent);                    

                    // Cleared on every call so candidates from an earlier frame never carry over.
                    m_enemiesKeys.Clear();

                    foreach (var enemy in enemiesSet)
                    {
                        //Skip Owner
                        GameObject enemyGo = enemy.Value.gameObject;
                        if (ignoreOwner.Value && enemyGo == Owner)
                        {
                            continue;
                        }

                        Collider2D enemyCollider = enemyGo.GetComponent<Collider2D>();
                        if (!m_areaTrigger.IsTouching(enemyCollider))
                        {
                            continue;
                        }

                        // The dictionary key is stored rather than the GameObject, and the chosen
                        // key is used to index enemiesSet again below.
                        m_enemiesKeys.Add(enemy.Key);
                    }

                    if (m_enemiesKeys.Count > 0)
                    {
                        // Random.Range with int arguments excludes the maximum. With 3 candidates
                        // it returns 0, 1 or 2, so every candidate is reachable.
                        int randomIdx = m_enemiesKeys[UnityEngine.Random.Range(0, m_enemiesKeys.Count)];
                        GameObject randomTargetGO = enemiesSet[randomIdx].gameObject;

                        storeObject.Value = randomTargetGO;
                        if (!storeDistance.IsNone)
                        {
                            // Each axis is made absolute, so the result holds gaps, not a
                            // direction. For example, owner (1,5,0) and enemy (4,2,0) give
                            // (-3,3,0), stored as (3,3,0).
                            Vector3 distance = ownerGo.transform.position - randomTargetGO.transform.position;
                            distance.x = Mathf.Abs(distance.x);
                            distance.y = Mathf.Abs(distance.y);
                            distance.z = Mathf.Abs(distance.z);

                            storeDistance.Value = distance;
                        }

                        // When no candidate is found, storeObject and storeDistance keep their
                        // previous values and the action does not finish here.
                        if (waitEnemyFound)
                        {
                            Finish();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caches a component together with the GameObject it was read from. It reads the component
        /// again only when the cache is empty or the GameObject changed, and a null GameObject
        /// leaves the cache as it was.
        /// </summary>
        private bool UpdateChache<T>(GameObject go, ref GameObject chachedGO, ref T component)
        {
            if (go == null)
            {
                return false;
            }

            if (component == null || chachedGO != go)
            {
                component = go.GetComponent<T>();
                chachedGO = go;

                if (component == null)
                {
                    LogWarning("Missing component: " + typeof(T).FullName + " on: " + go.name);
                }
            }

            return component != null;
        }
    }
}
