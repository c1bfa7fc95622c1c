/*
 * Finds, among the enemies the character group manager reports for a character, the one closest to
 * that character, counting only enemies whose Collider2D touches an area trigger collider. The
 * Character and trigger components are cached per GameObject by UpdateChache, which looks them up
 * again only when the source object changes or the cached component is missing. Distances are
 * compared squared and only the winner's distance is square-rooted before storing. The search runs
 * on entering the state and, with everyFrame, on each update.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Enemies")]
    [Tooltip("Finds the closest enemy to the specified Game Object that must have a Character Component.")]
    public class GetNearestEnemy : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The GameObject with the Character Component")]
        public FsmOwnerDefault gameObject;

        [Tooltip("If checked, ignores the object that owns this FSM.")]
        public FsmBool ignoreOwner;        
        [Tooltip("Object to use to limit the searching area")]
        public FsmGameObject areaTriggerGO;

        [UIHint(UIHint.Variable)]
        [Tooltip("Store the closest object.")]
        public FsmGameObject storeObject;

        [UIHint(UIHint.Variable)]
        [Tooltip("Store the distance to the closest object.")]
        public FsmFloat storeDistance;

        [Tooltip("Repeat every frame")]
        public bool everyFrame;

        #region variables
        private Character m_characterComponent;
        private GameObject m_cachedCharaGO;

        private Collider2D m_areaTrigger;
        private GameObject m_cachedAreaTriggerGO;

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
            DoFindClosest();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoFindClosest();
        }

        private void DoFindClosest()
        {
            // Picks either the FSM owner or the explicitly assigned GameObject, depending on the
            // owner option.
            GameObject ownerGo = gameObject.OwnerOption != OwnerDefaultOption.UseOwner ? gameObject.GameObject.Value : Owner;
            UpdateChache<Character>(ownerGo, ref m_cachedCharaGO, ref m_characterComponent);
            if (m_characterComponent != null)
            {
                UpdateChache<Collider2D>(areaTriggerGO.Value, ref m_cachedAreaTriggerGO, ref m_areaTrigger);
                if (m_areaTrigger != null)
                {
                    // The keys of this dictionary are not used here; only the Character values are
                    // walked.
                    Dictionary<int, Character> enemiesSet = Character.CharacterGroupManager.GetTargetEnemySet(m_characterComponent);
                    GameObject closest = null;
                    // Starts at infinity so the first enemy in range always wins.
                    float closestDistanceSqr = Mathf.Infinity;

                    foreach (var enemy in enemiesSet)
                    {
                        //Skip Owner
                        GameObject enemyGo = enemy.Value.gameObject;
                        // This compares against the FSM owner, not against the ownerGo chosen
                        // above.
                        if (ignoreOwner.Value && enemyGo == Owner)
                        {
                            continue;
                        }

                        Collider2D enemyCollider = enemyGo.GetComponent<Collider2D>();                        
                        // Enemies whose collider is not currently touching the area trigger are
                        // excluded. The trigger thus bounds the search area.
                        if (!m_areaTrigger.IsTouching(enemyCollider))
                        {
                            continue;
                        }

                        // Squared distances keep the same order as real distances, so the square
                        // root is skipped in the loop. For example, 9 beats 16 just as 3 beats 4.
                        float distance = (ownerGo.transform.position - enemyGo.transform.position).sqrMagnitude;
                        if (distance < closestDistanceSqr)
                        {                            
                            closestDistanceSqr = distance;
                            closest = enemyGo;
                        }                   
                    }

                    storeObject.Value = closest;

                    // When no enemy qualifies, closest is null and the stored distance is the
                    // square root of infinity, which is infinity.
                    if (!storeDistance.IsNone)
                    {
                        storeDistance.Value = Mathf.Sqrt(closestDistanceSqr);
                    }
                }                
            }                      
        }

        /// <summary>
        /// Keeps a component cached alongside the GameObject it came from. It looks the component
        /// up again only when the cache is empty or the GameObject differs. A null GameObject
        /// leaves the cache untouched and returns false.
        /// </summary>
        private bool UpdateChache<T>(GameObject go, ref GameObject chachedGO, ref T component)
        {
            if(go == null)
            {
                return false;
            }

            // A failed lookup leaves component null. The next call therefore tries GetComponent
            // again and logs the warning again.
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
