using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Tuning values shared by the whole game.
    /// </summary>
    [CreateAssetMenu(fileName = "GameConstantsDB", menuName = "GameDB/GameConstants", order = 2)]
    public class GameConstantsDB : ScriptableObject
    {
        /// <summary>
        /// Cap on the speed an attack can give a character.
        /// </summary>
        public float maxSpeedUnderAttack;
    }
}
