// Stand-in for ProCamera2D's CameraTarget (ProCamera2D is absent): a followed transform with its influences and offset.
using System;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [Serializable]
    public class CameraTarget
    {
        public Transform TargetTransform;
        public float TargetInfluenceH = 1.0f;
        public float TargetInfluenceV = 1.0f;
        public Vector2 TargetOffset;

        // How much of its influence the target has now (0 to 1): a target added or removed with a
        // duration fades in or out; TargetInfluenceH / V stay as set.
        internal float m_fade = 1.0f;
        internal float m_fadeSpeed;
        internal bool m_removeWhenFaded;

        internal void FadeTo(bool fadeIn, float duration)
        {
            m_removeWhenFaded = !fadeIn;
            float goal = fadeIn ? 1.0f : 0.0f;
            if (duration <= 0.0f)
            {
                m_fade = goal;
                m_fadeSpeed = 0.0f;
            }
            else
            {
                m_fadeSpeed = 1.0f / duration;
            }
        }

        /// <summary>Advances the fade; true when the target has faded out and should go.</summary>
        internal bool StepFade(float deltaTime)
        {
            float goal = m_removeWhenFaded ? 0.0f : 1.0f;
            if (m_fadeSpeed > 0.0f)
            {
                m_fade = Mathf.MoveTowards(m_fade, goal, m_fadeSpeed * deltaTime);
                if (m_fade == goal)
                {
                    m_fadeSpeed = 0.0f;
                }
            }
            return m_removeWhenFaded && m_fade <= 0.0f;
        }
    }
}
