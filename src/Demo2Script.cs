/*
 * Builds a two-by-two checkerboard on the tile map attached to the same object. Awake looks up the
 * TileMapBehaviour, and Start assigns the mesh settings and then paints the four tiles.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityTileMap;

public class Demo2Script : MonoBehaviour
{
    private TileMapBehaviour m_tileMapBehaviour;

    private void Awake()
    {
        m_tileMapBehaviour = GetComponent<TileMapBehaviour>();

        if (m_tileMapBehaviour == null)
        {
            Debug.LogError("TileMapBehaviour not found");
        }
    }

    // Use this for initialization
    private void Start()
    {
        TileMeshSettings tileMeshSettings = new TileMeshSettings
        {
            TilesX = 2,
            TilesY = 2,
            TileResolution = 16,
            TileSize = 1,
        };
        m_tileMapBehaviour.MeshSettings = tileMeshSettings;

        // The colour alternates with the parity of x + y: (0,0) and (1,1) get white, and the mixed
        // coordinates get black.
        m_tileMapBehaviour.PaintTile(0, 0, Color.white);
        m_tileMapBehaviour.PaintTile(1, 0, Color.black);
        m_tileMapBehaviour.PaintTile(0, 1, Color.black);
        m_tileMapBehaviour.PaintTile(1, 1, Color.white);
    }
}
