// Stand-in for ProCamera2D's core camera component (ProCamera2D is absent): keeps the targets and moves the camera toward them plainly.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Each LateUpdate the camera's transform moves toward the influence-weighted middle of its
    /// targets (each target's position plus offset), a smoothing time constant per axis; then the
    /// Rooms extension keeps it in the current room and a playing cinematic takes over. The z
    /// position is left as it is. Extensions live on the same GameObject.
    /// </summary>
    public class ProCamera2D : MonoBehaviour
    {
        private static ProCamera2D s_instance;

        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        /// <summary>Seconds the camera takes to cover about 63% of the way to its goal (0 is at once).</summary>
        public float HorizontalFollowSmoothness = 0.15f;
        public float VerticalFollowSmoothness = 0.15f;

        /// <summary>The camera in the scene (the last one awoken, or the first active one found).</summary>
        public static ProCamera2D Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<ProCamera2D>();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Follows the transform (or, if it is followed already, sets its influences and offset
        /// again); with a duration its influence grows from nothing over that many seconds.
        /// </summary>
        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1.0f, float targetInfluenceV = 1.0f, float duration = 0.0f, Vector2 targetOffset = default(Vector2))
        {
            if (targetTransform == null)
            {
                Debug.LogWarning("ProCamera2D: no transform given for a camera target.");
                return null;
            }
            CameraTarget target = CameraTargets.Find(t => t.TargetTransform == targetTransform);
            if (target == null)
            {
                target = new CameraTarget();
                target.TargetTransform = targetTransform;
                target.m_fade = duration > 0.0f ? 0.0f : 1.0f;
                CameraTargets.Add(target);
            }
            target.TargetInfluenceH = targetInfluenceH;
            target.TargetInfluenceV = targetInfluenceV;
            target.TargetOffset = targetOffset;
            target.FadeTo(true, duration);
            return target;
        }

        /// <summary>Stops following the transform, at once or with its influence fading out over duration seconds.</summary>
        public void RemoveCameraTarget(Transform targetTransform, float duration = 0.0f)
        {
            foreach (CameraTarget target in CameraTargets.ToArray())
            {
                if (target.TargetTransform == targetTransform)
                {
                    RemoveTarget(target, duration);
                }
            }
        }

        public void RemoveAllCameraTargets(float duration = 0.0f)
        {
            foreach (CameraTarget target in CameraTargets.ToArray())
            {
                RemoveTarget(target, duration);
            }
        }

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            Vector3 position = transform.position;
            transform.position = new Vector3(cameraPos.x, cameraPos.y, position.z);
        }

        private void RemoveTarget(CameraTarget target, float duration)
        {
            if (duration <= 0.0f)
            {
                CameraTargets.Remove(target);
            }
            else
            {
                target.FadeTo(false, duration);
            }
        }

        private void Awake()
        {
            s_instance = this;
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(s_instance, this))
            {
                s_instance = null;
            }
        }

        private void LateUpdate()
        {
            Step(Time.deltaTime);
        }

        private void Step(float deltaTime)
        {
            foreach (ProCamera2DRails rails in GetComponents<ProCamera2DRails>())
            {
                if (rails.enabled)
                {
                    rails.StepRails(this);
                }
            }

            foreach (CameraTarget target in CameraTargets.ToArray())
            {
                if (target.StepFade(deltaTime))
                {
                    CameraTargets.Remove(target);
                }
            }

            Vector3 position = transform.position;
            Vector2 current = position;
            Vector2 goal = TargetsMidPoint(current);
            Vector2 next = new Vector2(
                Follow(current.x, goal.x, HorizontalFollowSmoothness, deltaTime),
                Follow(current.y, goal.y, VerticalFollowSmoothness, deltaTime));

            ProCamera2DRooms rooms = GetComponent<ProCamera2DRooms>();
            if (rooms != null && rooms.enabled)
            {
                next = rooms.Constrain(next, deltaTime);
            }

            ProCamera2DCinematics cinematics = GetComponent<ProCamera2DCinematics>();
            if (cinematics != null && cinematics.enabled && cinematics.IsPlaying)
            {
                Vector2 home = rooms != null && rooms.enabled ? rooms.ClampToCurrentRoom(goal) : goal;
                next = cinematics.Step(home, deltaTime);
            }

            transform.position = new Vector3(next.x, next.y, position.z);
        }

        /// <summary>The influence-weighted middle of the live targets; an axis with no influence stays where it is.</summary>
        private Vector2 TargetsMidPoint(Vector2 current)
        {
            float sumH = 0.0f;
            float sumV = 0.0f;
            float x = 0.0f;
            float y = 0.0f;
            foreach (CameraTarget target in CameraTargets)
            {
                if (target.TargetTransform == null)
                {
                    continue;
                }
                Vector3 p = target.TargetTransform.position;
                float h = target.TargetInfluenceH * target.m_fade;
                float v = target.TargetInfluenceV * target.m_fade;
                x += (p.x + target.TargetOffset.x) * h;
                y += (p.y + target.TargetOffset.y) * v;
                sumH += h;
                sumV += v;
            }
            return new Vector2(sumH > 0.0f ? x / sumH : current.x, sumV > 0.0f ? y / sumV : current.y);
        }

        private static float Follow(float current, float goal, float smoothness, float deltaTime)
        {
            if (smoothness <= 0.0f)
            {
                return goal;
            }
            return current + (goal - current) * (1.0f - (float)System.Math.Exp(-deltaTime / smoothness));
        }
    }
}
