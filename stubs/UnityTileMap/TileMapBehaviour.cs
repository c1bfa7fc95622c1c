// Stand-in for UnityTileMap's TileMapBehaviour (the tile map plug-in is absent): a grid of tiles that keeps each tile's colour; nothing is drawn.
using System;
using UnityEngine;

namespace UnityTileMap
{
    /// <summary>
    /// Setting MeshSettings lays out a fresh TilesX by TilesY grid, every tile clear (0,0,0,0), as
    /// a new texture would be. PaintTile colours one tile; GetTileColor reads it back. x counts
    /// columns from the left, y rows from the bottom; a tile outside the grid throws.
    /// </summary>
    public class TileMapBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TileMeshSettings m_meshSettings;
        [SerializeField]
        private Color[] m_tileColors = new Color[0];

        public TileMeshSettings MeshSettings
        {
            get { return m_meshSettings; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (value.TilesX < 0 || value.TilesY < 0)
                {
                    throw new ArgumentException("A tile map cannot have a negative number of tiles.");
                }
                m_meshSettings = value;
                m_tileColors = new Color[value.TilesX * value.TilesY];
            }
        }

        public void PaintTile(int x, int y, Color color)
        {
            m_tileColors[TileIndex(x, y)] = color;
        }

        /// <summary>The colour last painted on the tile (clear if never painted).</summary>
        public Color GetTileColor(int x, int y)
        {
            return m_tileColors[TileIndex(x, y)];
        }

        private int TileIndex(int x, int y)
        {
            if (m_meshSettings == null)
            {
                throw new InvalidOperationException("The tile map has no MeshSettings yet.");
            }
            if (x < 0 || x >= m_meshSettings.TilesX)
            {
                throw new ArgumentOutOfRangeException("x", x, "Tile column outside the map.");
            }
            if (y < 0 || y >= m_meshSettings.TilesY)
            {
                throw new ArgumentOutOfRangeException("y", y, "Tile row outside the map.");
            }
            return y * m_meshSettings.TilesX + x;
        }
    }
}
