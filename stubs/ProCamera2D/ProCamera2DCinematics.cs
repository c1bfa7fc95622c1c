// Stand-in for ProCamera2D's Cinematics extension (ProCamera2D is absent): plays its targets in turn, easing the camera to each and holding.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [Serializable]
    public class CinematicTarget
    {
        public Transform TargetTransform;
        public float EaseInDuration = 1.0f;
        /// <summary>Seconds to stay on the target; below 0, until GoToNextTarget or Stop.</summary>
        public float HoldDuration = 1.0f;
        /// <summary>Kept, not applied (the stand-in does not zoom).</summary>
        public float Zoom = 1.0f;
        public EaseType EaseType = EaseType.EaseOut;
    }

    /// <summary>
    /// Play takes the camera over: it eases from where it is to each target in CinematicTargets
    /// (EaseInDuration, EaseType), stays on it (HoldDuration), then goes on to the next; after the
    /// last, or on Stop, it eases back to the camera's own way over EndDuration and IsPlaying goes
    /// false. Playing with no target holds the camera where it is until a target comes through
    /// GoToNextTarget. UseLetterbox is kept, nothing is drawn.
    /// </summary>
    public class ProCamera2DCinematics : MonoBehaviour
    {
        private enum Phase
        {
            EaseIn,
            Hold,
            EaseOut,
        }

        public List<CinematicTarget> CinematicTargets = new List<CinematicTarget>();
        public float EndDuration = 1.0f;
        public EaseType EndEaseType = EaseType.EaseOut;
        public bool UseLetterbox = true;

        private bool m_playing;
        private Phase m_phase;
        private CinematicTarget m_current;
        private float m_elapsed;
        private Vector2 m_from;
        private Vector2 m_holdPosition;

        public bool IsPlaying
        {
            get { return m_playing; }
        }

        public void Play()
        {
            if (m_playing)
            {
                return;
            }
            m_playing = true;
            m_current = null;
            m_holdPosition = transform.position;
            m_phase = Phase.Hold;
            m_elapsed = 0.0f;
            if (CinematicTargets.Count > 0)
            {
                BeginTarget(CinematicTargets[0]);
            }
        }

        /// <summary>Ends the sequence, easing back over EndDuration.</summary>
        public void Stop()
        {
            if (!m_playing || m_phase == Phase.EaseOut)
            {
                return;
            }
            if (EndDuration <= 0.0f)
            {
                StopImmediately();
                return;
            }
            m_phase = Phase.EaseOut;
            m_from = transform.position;
            m_elapsed = 0.0f;
            m_current = null;
        }

        /// <summary>Ends the sequence at once; the camera goes its own way from the next frame.</summary>
        public void StopImmediately()
        {
            m_playing = false;
            m_current = null;
        }

        public void Toggle()
        {
            if (m_playing)
            {
                Stop();
            }
            else
            {
                Play();
            }
        }

        /// <summary>While playing, goes on to the target after the current one in the list (the first if the current one is gone), or ends.</summary>
        public void GoToNextTarget()
        {
            if (!m_playing || m_phase == Phase.EaseOut)
            {
                return;
            }
            int next = CinematicTargets.IndexOf(m_current) + 1;
            if (next < CinematicTargets.Count)
            {
                BeginTarget(CinematicTargets[next]);
            }
            else
            {
                Stop();
            }
        }

        private void BeginTarget(CinematicTarget target)
        {
            m_current = target;
            m_phase = Phase.EaseIn;
            m_elapsed = 0.0f;
            m_from = transform.position;
            m_holdPosition = TargetPosition(target, m_from);
        }

        private static Vector2 TargetPosition(CinematicTarget target, Vector2 fallback)
        {
            return target != null && target.TargetTransform != null ? (Vector2)target.TargetTransform.position : fallback;
        }

        /// <summary>Where the camera goes this frame while playing; home is where its own targets would have it.</summary>
        internal Vector2 Step(Vector2 home, float deltaTime)
        {
            m_elapsed += deltaTime;
            switch (m_phase)
            {
                case Phase.EaseIn:
                {
                    m_holdPosition = TargetPosition(m_current, m_holdPosition);
                    float duration = m_current != null ? m_current.EaseInDuration : 0.0f;
                    EaseType ease = m_current != null ? m_current.EaseType : EaseType.Linear;
                    float k = duration > 0.0f ? Easing.Apply(ease, m_elapsed / duration) : 1.0f;
                    Vector2 position = Vector2.Lerp(m_from, m_holdPosition, k);
                    if (m_elapsed >= duration)
                    {
                        m_phase = Phase.Hold;
                        m_elapsed = 0.0f;
                    }
                    return position;
                }
                case Phase.Hold:
                {
                    m_holdPosition = TargetPosition(m_current, m_holdPosition);
                    Vector2 position = m_holdPosition;
                    if (m_current != null && m_current.HoldDuration >= 0.0f && m_elapsed >= m_current.HoldDuration)
                    {
                        GoToNextTarget();
                    }
                    return position;
                }
                default:
                {
                    float k = EndDuration > 0.0f ? Easing.Apply(EndEaseType, m_elapsed / EndDuration) : 1.0f;
                    if (m_elapsed >= EndDuration)
                    {
                        m_playing = false;
                        return home;
                    }
                    return Vector2.Lerp(m_from, home, k);
                }
            }
        }
    }
}
