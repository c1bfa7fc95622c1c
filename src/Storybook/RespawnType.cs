/*
 * Respawn kinds: QUICK, DEATH or DOOR; QUICK is the default value.
 */
namespace Storybook
{
    public enum RespawnType
    {
        QUICK,
        DEATH,
        DOOR
    }
}
