/*
 * Checkpoint registry and events; all behaviour comes from GenericRespawnSystem.
 */
namespace Storybook
{
    public class CheckpointSystem : GenericRespawnSystem
    {
    }
}
