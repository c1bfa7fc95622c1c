// Stand-in for ProCamera2D's Rails extension (ProCamera2D is absent): rails targets followed through proxies held on the rail line.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// RailNodes make a line. While the rails targets are enabled, the camera follows a proxy for
    /// each of them, kept each frame at the point of the line nearest to its target (the target
    /// itself when there are no nodes). Disabling hands the targets back to the camera directly.
    /// </summary>
    public class ProCamera2DRails : MonoBehaviour
    {
        public List<Vector2> RailNodes = new List<Vector2>();

        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        private readonly Dictionary<CameraTarget, Transform> m_proxies = new Dictionary<CameraTarget, Transform>();
        private bool m_targetsEnabled;

        public CameraTarget AddRailsTarget(Transform targetTransform, float targetInfluenceH = 1.0f, float targetInfluenceV = 1.0f, Vector2 targetOffset = default(Vector2))
        {
            CameraTarget target = new CameraTarget();
            target.TargetTransform = targetTransform;
            target.TargetInfluenceH = targetInfluenceH;
            target.TargetInfluenceV = targetInfluenceV;
            target.TargetOffset = targetOffset;
            CameraTargets.Add(target);
            if (m_targetsEnabled)
            {
                AddProxy(Camera2D(), target, 0.0f);
            }
            return target;
        }

        /// <summary>The camera follows the rails targets (through their proxies), their influence growing over duration seconds.</summary>
        public void EnableTargets(float duration = 0.0f)
        {
            m_targetsEnabled = true;
            ProCamera2D camera = Camera2D();
            foreach (CameraTarget target in CameraTargets)
            {
                if (!m_proxies.ContainsKey(target))
                {
                    AddProxy(camera, target, duration);
                }
            }
        }

        /// <summary>The proxies fade out over duration seconds and the rails targets become plain camera targets.</summary>
        public void DisableTargets(float duration = 0.0f)
        {
            m_targetsEnabled = false;
            ProCamera2D camera = Camera2D();
            foreach (KeyValuePair<CameraTarget, Transform> entry in new List<KeyValuePair<CameraTarget, Transform>>(m_proxies))
            {
                CameraTarget target = entry.Key;
                DropProxy(camera, target, duration);
                if (camera != null && target.TargetTransform != null)
                {
                    camera.AddCameraTarget(target.TargetTransform, target.TargetInfluenceH, target.TargetInfluenceV, duration, target.TargetOffset);
                }
            }
        }

        /// <summary>Moves each proxy to its target's place on the rails (called by the camera before it moves).</summary>
        internal void StepRails(ProCamera2D camera)
        {
            foreach (KeyValuePair<CameraTarget, Transform> entry in new List<KeyValuePair<CameraTarget, Transform>>(m_proxies))
            {
                if (!CameraTargets.Contains(entry.Key))
                {
                    DropProxy(camera, entry.Key, 0.0f);
                }
                else if (entry.Value != null && entry.Key.TargetTransform != null)
                {
                    PlaceProxy(entry.Value, entry.Key.TargetTransform);
                }
            }
        }

        private ProCamera2D Camera2D()
        {
            ProCamera2D camera = GetComponent<ProCamera2D>();
            return camera != null ? camera : ProCamera2D.Instance;
        }

        private void AddProxy(ProCamera2D camera, CameraTarget target, float duration)
        {
            if (target.TargetTransform == null)
            {
                return;
            }
            GameObject proxy = new GameObject("Rails proxy of " + target.TargetTransform.name);
            PlaceProxy(proxy.transform, target.TargetTransform);
            m_proxies[target] = proxy.transform;
            if (camera != null)
            {
                camera.AddCameraTarget(proxy.transform, target.TargetInfluenceH, target.TargetInfluenceV, duration, target.TargetOffset);
            }
        }

        private void DropProxy(ProCamera2D camera, CameraTarget target, float duration)
        {
            Transform proxy = m_proxies[target];
            m_proxies.Remove(target);
            if (proxy == null)
            {
                return;
            }
            if (camera != null)
            {
                camera.RemoveCameraTarget(proxy, duration);
            }
            Destroy(proxy.gameObject, duration);
        }

        private void PlaceProxy(Transform proxy, Transform target)
        {
            Vector3 p = target.position;
            Vector2 onRails = NearestPointOnRails(p);
            proxy.position = new Vector3(onRails.x, onRails.y, p.z);
        }

        private Vector2 NearestPointOnRails(Vector2 point)
        {
            if (RailNodes.Count == 0)
            {
                return point;
            }
            if (RailNodes.Count == 1)
            {
                return RailNodes[0];
            }
            Vector2 best = RailNodes[0];
            float bestDistance = float.MaxValue;
            for (int i = 0; i < RailNodes.Count - 1; i++)
            {
                Vector2 a = RailNodes[i];
                Vector2 b = RailNodes[i + 1];
                Vector2 ab = b - a;
                float lengthSq = Vector2.Dot(ab, ab);
                float t = lengthSq > 0.0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / lengthSq) : 0.0f;
                Vector2 candidate = a + ab * t;
                float distance = Vector2.Distance(point, candidate);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = candidate;
                }
            }
            return best;
        }
    }
}
