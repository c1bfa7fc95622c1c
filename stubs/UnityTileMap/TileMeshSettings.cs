// Stand-in for UnityTileMap's TileMeshSettings (the tile map plug-in is absent): the map's size in tiles, pixels per tile and world size of a tile.
using System;
using UnityEngine;

namespace UnityTileMap
{
    [Serializable]
    public class TileMeshSettings
    {
        [SerializeField]
        private int m_tilesX;
        [SerializeField]
        private int m_tilesY;
        [SerializeField]
        private int m_tileResolution;
        [SerializeField]
        private float m_tileSize;

        /// <summary>Number of tile columns.</summary>
        public int TilesX
        {
            get { return m_tilesX; }
            set { m_tilesX = value; }
        }

        /// <summary>Number of tile rows.</summary>
        public int TilesY
        {
            get { return m_tilesY; }
            set { m_tilesY = value; }
        }

        /// <summary>Pixels per tile side in the map's texture.</summary>
        public int TileResolution
        {
            get { return m_tileResolution; }
            set { m_tileResolution = value; }
        }

        /// <summary>World units per tile side.</summary>
        public float TileSize
        {
            get { return m_tileSize; }
            set { m_tileSize = value; }
        }
    }
}
