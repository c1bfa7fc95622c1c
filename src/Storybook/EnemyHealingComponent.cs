using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
    /// <summary>
    /// Healing of an enemy, whose health lives in its damage FSM: the current health variable
    /// grows up to the initial health variable while a healer reaches it.
    /// </summary>
    public class EnemyHealingComponent : BaseHealingComponent
    {
        public PlayMakerFSM damageFSM;
        public string initialHealthVariable;
        public string currentHealthVariable = "CurrentHealth";

        protected override bool Heal(Character character, float amount)
        {
            if (damageFSM == null)
            {
                return false;
            }

            FsmFloat currentHealth = damageFSM.FsmVariables.FindFsmFloat(currentHealthVariable);
            FsmFloat initialHealth = damageFSM.FsmVariables.FindFsmFloat(initialHealthVariable);
            if (currentHealth == null || initialHealth == null || currentHealth.Value >= initialHealth.Value)
            {
                return false;
            }

            currentHealth.Value = Mathf.Min(currentHealth.Value + amount, initialHealth.Value);
            return true;
        }
    }
}
