/*
 * Spawns rewards for a GameObject once on entry. UpdateChache looks up its RewardConfig and stores
 * it in m_ChachedComponent through the ref parameter. SpawnRewards then runs with that GameObject
 * and isCriticalDeath, and the action finishes whether or not a component was found.
 */
using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/System")]
    [Tooltip("Active rewards spawner component")]
    public class SpawnRewardsAction : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The GameObject with the Character Component")]
        public FsmOwnerDefault gameObject;

        public bool isCriticalDeath;

        private GameObject m_ChachedGO;
        private RewardConfig m_ChachedComponent;

        public override void OnEnter()
        {
            UpdateChache(Fsm.GetOwnerDefaultTarget(gameObject), ref m_ChachedGO, ref m_ChachedComponent);

            if (m_ChachedComponent != null)
                m_ChachedComponent.SpawnRewards(m_ChachedGO, isCriticalDeath);

            Finish();
        }

        // Will get the Required Component and save it locally. Will also check all the 'missing components'
        T UpdateChache<T>(GameObject go, ref GameObject chachedGO, ref T component)
        {
            if (go == null)
            {
                return default(T);
            }

            // The lookup repeats only when nothing is cached or the target GameObject changed.
            // Callers read the component from the ref parameter.
            if ((component == null) || (chachedGO != go))
            {
                component = go.GetComponent<T>();
                chachedGO = go;

                if (component == null)
                {
                    LogWarning("Missing component: " + typeof(T).FullName + " on: " + go.name);
                }
            }
            return default(T);
        }
    }
}
