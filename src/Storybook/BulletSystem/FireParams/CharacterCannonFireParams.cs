namespace Storybook.BulletSystem.FireParams
{
    /// <summary>
    /// Parameters for the character cannon fire.
    /// </summary>
    public class CharacterCannonFireParams : BaseFireParams
    {
        /// <summary>
        /// When true, the bullet is meant to apply NewGravityScale on enable and reset it after
        /// TimeToResetGravityScale.
        /// </summary>
        public bool SetGravityScaleOnEnable = false;
        public float NewGravityScale;
        public float TimeToResetGravityScale;
    }
}
