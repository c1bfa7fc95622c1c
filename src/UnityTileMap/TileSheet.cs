/*
 * Asset that stores tiles as pairs of an integer id and a Sprite, in a serialized list. Lookups go
 * both ways, from id to sprite or name and from sprite name to id, each by linear search that
 * takes the first match. Add assigns the smallest unused non-negative id, so ids freed by Remove
 * are handed out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityTileMap;

namespace UnityTileMap
{
    [Serializable]
    public class TileSheet : ScriptableObject
    {
        [SerializeField]
        private List<TileEntry> m_tiles = new List<TileEntry>();

        [Serializable]
        private class TileEntry
        {
            public int Id;
            public Sprite Sprite;
        }

        /// <summary>
        /// Returns a new list, so the caller's copy does not change when tiles are later added or
        /// removed.
        /// </summary>
        public IEnumerable<string> Names
        {
            get
            {
                return m_tiles.Select(x => x.Sprite.name).ToList();
            }
        }

        public IEnumerable<int> Ids
        {
            get
            {
                return m_tiles.Select(x => x.Id).ToList();
            }
        }

        public int Count
        {
            get
            {
                return m_tiles.Count;
            }
        }

        public Sprite Get(int id)
        {
            TileEntry entry = GetEntry(id);
            if (entry == null)
            {
                // An unknown id throws rather than returning null, so callers that may miss should
                // check Contains first.
                throw new KeyNotFoundException(id.ToString());
            }
            return entry.Sprite;
        }

        public int Lookup(string spriteName)
        {
            // Matching is by sprite name, so when two entries use sprites with the same name, the
            // first in list order is returned.
            TileEntry entry = GetEntry(spriteName);
            if (entry == null)
            {
                throw new KeyNotFoundException(spriteName);
            }
            return entry.Id;
        }

        public string Lookup(int id)
        {
            return m_tiles.FirstOrDefault(x => x.Id == id).Sprite.name;
        }

        public bool Contains(string name)
        {
            return GetEntry(name) != null;
        }

        public bool Contains(int id)
        {
            return GetEntry(id) != null;
        }

        public int Add(Sprite sprite)
        {
            if (sprite == null)
            {
                // A null sprite is rejected here, which keeps the name lookups from meeting a
                // missing Sprite on entries added through this method.
                throw new ArgumentNullException("sprite");
            }
            TileEntry entry = new TileEntry()
            {
                Id = this.GenerateNewId(),
                Sprite = sprite
            };
            m_tiles.Add(entry);
            return entry.Id;
        }

        public void Remove(int id)
        {
            // Only the first entry with the id is removed, and an unknown id leaves the list
            // unchanged.
            for (int i = 0; i < m_tiles.Count; i++)
            {
                if (m_tiles[i].Id == id)
                {
                    m_tiles.RemoveAt(i);
                    break;
                }
            }
        }

        private TileEntry GetEntry(int id)
        {
            return m_tiles.FirstOrDefault(entry => entry.Id == id);
        }

        private TileEntry GetEntry(string spriteName)
        {
            return m_tiles.FirstOrDefault(entry => entry.Sprite.name == spriteName);
        }

        /// <summary>
        /// Tries 0, 1, 2 and so on, scanning every entry for each candidate, and returns the first
        /// one no entry uses. For example, ids {0, 1, 3} give 2.
        /// </summary>
        private int GenerateNewId()
        {
            int i = 0;
            while (true)
            {
                bool found = true;
                foreach (TileEntry entry in m_tiles)
                {
                    if (entry.Id == i)
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return i;
                }
                i++;
            }
        }
    }
}
