/*
 * Mesh layout choice, either one quad or a grid of quads; SingleQuad is the default value.
 */
namespace UnityTileMap
{
    public enum MeshMode
    {
        SingleQuad,
        QuadGrid
    }
}
