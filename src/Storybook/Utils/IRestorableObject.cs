namespace Storybook.Utils
{
    /// <summary>
    /// Interface for objects that can be saved and restored its save information
    /// </summary>
    interface IRestorableObject
    {
        /// <summary>
        /// State is keyed by respawner id, so save and restore must pass the same id.
        /// </summary>
        void SaveState(ObjectId respawnerId);

        void RestoreState(ObjectId respawnerId);
    }
}
