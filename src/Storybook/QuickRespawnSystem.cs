/*
 * Quick-respawn registry and events, with every behaviour inherited from GenericRespawnSystem.
 */
namespace Storybook
{
    public class QuickRespawnSystem : GenericRespawnSystem
    {

    }
}
