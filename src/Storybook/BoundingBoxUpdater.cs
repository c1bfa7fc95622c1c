using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Keeps named bounding boxes that the animation drives. Each box comes from a child object
    /// named like the box id (e.g. "bbox_damage"): the child is a unit square centred on its
    /// position that the animation moves, rotates and scales. The box is that square's
    /// axis-aligned extent in this object's local space. A box is worked out when first asked
    /// for, again on UpdateBB, and every LateUpdate while it is updatable.
    /// </summary>
    public class BoundingBoxUpdater : MonoBehaviour
    {
        private class BoundingBoxEntry
        {
            public BoundingBox box = new BoundingBox();
            public Transform marker;
            public bool updatable;
        }

        private static readonly Vector3[] UNIT_SQUARE_CORNERS =
        {
            new Vector3(-0.5f, -0.5f, 0.0f),
            new Vector3(-0.5f, 0.5f, 0.0f),
            new Vector3(0.5f, -0.5f, 0.0f),
            new Vector3(0.5f, 0.5f, 0.0f)
        };

        private Dictionary<int, BoundingBoxEntry> m_entries = new Dictionary<int, BoundingBoxEntry>();

        /// <summary>
        /// The same BoundingBox object on every call for an id, updated in place; null when no
        /// child has the id's name.
        /// </summary>
        public BoundingBox GetBoundingBox(ObjectId boundingBoxId)
        {
            BoundingBoxEntry entry = GetEntry(boundingBoxId);
            return entry != null ? entry.box : null;
        }

        public void SetBoundingBoxUpdatable(ObjectId boundingBoxId, bool updatable)
        {
            BoundingBoxEntry entry = GetEntry(boundingBoxId);
            if (entry != null)
            {
                entry.updatable = updatable;
            }
        }

        /// <summary>
        /// Works out every known box now, updatable or not.
        /// </summary>
        public void UpdateBB()
        {
            foreach (BoundingBoxEntry entry in m_entries.Values)
            {
                ComputeBox(entry);
            }
        }

        private void LateUpdate()
        {
            // Runs after the animation has posed the children for this frame.
            foreach (BoundingBoxEntry entry in m_entries.Values)
            {
                if (entry.updatable)
                {
                    ComputeBox(entry);
                }
            }
        }

        private BoundingBoxEntry GetEntry(ObjectId boundingBoxId)
        {
            if (boundingBoxId == null)
            {
                return null;
            }

            BoundingBoxEntry entry;
            if (m_entries.TryGetValue(boundingBoxId.Id, out entry))
            {
                return entry;
            }

            Transform marker = FindMarker(boundingBoxId.Id);
            if (marker == null)
            {
                Debug.LogErrorFormat("BoundingBoxUpdater: no bounding box {0} under {1}.", boundingBoxId.Id, name);
                return null;
            }

            entry = new BoundingBoxEntry();
            entry.marker = marker;
            ComputeBox(entry);
            m_entries.Add(boundingBoxId.Id, entry);
            return entry;
        }

        private Transform FindMarker(int boundingBoxId)
        {
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (child != transform && ObjectId.StringToId(child.name, ObjectId.Usage.Animator) == boundingBoxId)
                {
                    return child;
                }
            }

            return null;
        }

        private void ComputeBox(BoundingBoxEntry entry)
        {
            // A destroyed marker leaves the box as it was.
            if (entry.marker == null)
            {
                return;
            }

            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in UNIT_SQUARE_CORNERS)
            {
                Vector3 worldCorner = entry.marker.TransformPoint(corner);
                Vector2 localCorner = transform.InverseTransformPoint(worldCorner);
                min.x = Mathf.Min(min.x, localCorner.x);
                min.y = Mathf.Min(min.y, localCorner.y);
                max.x = Mathf.Max(max.x, localCorner.x);
                max.y = Mathf.Max(max.y, localCorner.y);
            }

            entry.box.min = min;
            entry.box.max = max;
        }
    }
}
