// Stand-in for UnityEngine.ParticleSystem (Unity is absent): playing state, module settings that read back, and particles counted by age as the system emits; nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3,
    }

    /// <summary>
    /// Unity's enum also has Gradient, TwoGradients and RandomColor; this stub has only the two
    /// plain color modes, so MinMaxGradient holds colors and never a gradient.
    /// </summary>
    public enum ParticleSystemGradientMode
    {
        Color = 0,
        TwoColors = 2,
    }

    /// <summary>
    /// Plays (Unity's defaults: play on awake, looping, 5 s duration, 5 s lifetime, 10 particles a second, 1000 at most):
    /// while playing, time advances with the frame times simulationSpeed, particles are emitted at the emission rate
    /// during the duration (over again when looping) and each lives its start lifetime. Stopping with StopEmitting lets
    /// the live particles die out before the system counts as stopped.
    /// </summary>
    public class ParticleSystem : Component, IEngineStep
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField]
            private ParticleSystemCurveMode m_Mode;
            [SerializeField]
            private float m_ConstantMin;
            [SerializeField]
            private float m_ConstantMax;
            [SerializeField]
            private float m_CurveMultiplier;
            [SerializeField]
            private AnimationCurve m_CurveMin;
            [SerializeField]
            private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = constant;
                m_ConstantMax = constant;
                m_CurveMultiplier = 1.0f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
                m_CurveMultiplier = 1.0f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_ConstantMin = 0.0f;
                m_ConstantMax = 0.0f;
                m_CurveMultiplier = multiplier;
                m_CurveMin = null;
                m_CurveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max)
            {
                m_Mode = ParticleSystemCurveMode.TwoCurves;
                m_ConstantMin = 0.0f;
                m_ConstantMax = 0.0f;
                m_CurveMultiplier = multiplier;
                m_CurveMin = min;
                m_CurveMax = max;
            }

            public ParticleSystemCurveMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            public float constant
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public float constantMin
            {
                get { return m_ConstantMin; }
                set { m_ConstantMin = value; }
            }

            public float constantMax
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public float curveMultiplier
            {
                get { return m_CurveMultiplier; }
                set { m_CurveMultiplier = value; }
            }

            public AnimationCurve curve
            {
                get { return m_CurveMax; }
                set { m_CurveMax = value; }
            }

            public AnimationCurve curveMin
            {
                get { return m_CurveMin; }
                set { m_CurveMin = value; }
            }

            public AnimationCurve curveMax
            {
                get { return m_CurveMax; }
                set { m_CurveMax = value; }
            }

            /// <summary>The value at time (0..1 over the duration or the particle's life), between min and max by lerpFactor.</summary>
            public float Evaluate(float time, float lerpFactor = 1.0f)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.TwoConstants:
                        return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                        return m_CurveMax == null ? 0.0f : m_CurveMax.Evaluate(time) * m_CurveMultiplier;
                    case ParticleSystemCurveMode.TwoCurves:
                        float a = m_CurveMin == null ? 0.0f : m_CurveMin.Evaluate(time);
                        float b = m_CurveMax == null ? 0.0f : m_CurveMax.Evaluate(time);
                        return Mathf.Lerp(a, b, lerpFactor) * m_CurveMultiplier;
                    default:
                        return m_ConstantMax;
                }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField]
            private ParticleSystemGradientMode m_Mode;
            [SerializeField]
            private Color m_ColorMin;
            [SerializeField]
            private Color m_ColorMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = color;
                m_ColorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
                m_ColorMax = max;
            }

            public ParticleSystemGradientMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            public Color color
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public Color colorMin
            {
                get { return m_ColorMin; }
                set { m_ColorMin = value; }
            }

            public Color colorMax
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        /// <summary>The main module: reads and writes the system's settings.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public float duration
            {
                get { return m_system.m_Duration; }
                // Settable at any time here; Unity refuses with an error to change the duration
                // while the system is playing.
                set { m_system.m_Duration = Mathf.Max(0.05f, value); }
            }

            public bool loop
            {
                get { return m_system.m_Looping; }
                set { m_system.m_Looping = value; }
            }

            public bool playOnAwake
            {
                get { return m_system.m_PlayOnAwake; }
                set { m_system.m_PlayOnAwake = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return m_system.m_StartLifetime; }
                set { m_system.m_StartLifetime = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return m_system.m_StartSpeed; }
                set { m_system.m_StartSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return m_system.m_StartSize; }
                set { m_system.m_StartSize = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_system.m_StartColor; }
                set { m_system.m_StartColor = value; }
            }

            public float simulationSpeed
            {
                get { return m_system.m_SimulationSpeed; }
                set { m_system.m_SimulationSpeed = value; }
            }

            public int maxParticles
            {
                get { return m_system.m_MaxParticles; }
                set { m_system.m_MaxParticles = Math.Max(0, value); }
            }
        }

        /// <summary>The emission module: reads and writes the system's emission settings.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system)
            {
                m_system = system;
            }

            public bool enabled
            {
                get { return m_system.m_EmissionEnabled; }
                set { m_system.m_EmissionEnabled = value; }
            }

            /// <summary>Particles a second; a curve is read over the duration.</summary>
            public MinMaxCurve rateOverTime
            {
                get { return m_system.m_RateOverTime; }
                set { m_system.m_RateOverTime = value; }
            }
        }

        [SerializeField]
        private float m_Duration = 5.0f;
        [SerializeField]
        private bool m_Looping = true;
        [SerializeField]
        private bool m_PlayOnAwake = true;
        [SerializeField]
        private MinMaxCurve m_StartLifetime = new MinMaxCurve(5.0f);
        [SerializeField]
        private MinMaxCurve m_StartSpeed = new MinMaxCurve(5.0f);
        [SerializeField]
        private MinMaxCurve m_StartSize = new MinMaxCurve(1.0f);
        [SerializeField]
        private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField]
        private float m_SimulationSpeed = 1.0f;
        [SerializeField]
        private int m_MaxParticles = 1000;
        [SerializeField]
        private bool m_EmissionEnabled = true;
        [SerializeField]
        private MinMaxCurve m_RateOverTime = new MinMaxCurve(10.0f);
        [SerializeField]
        private int m_RandomSeed;

        /// <summary>Each live particle: its age and its lifetime.</summary>
        private readonly List<Vector2> m_particles = new List<Vector2>();
        private bool m_playing;
        private bool m_paused;
        private bool m_emitting;
        private float m_time;
        private float m_emitAccumulator;
        private System.Random m_random;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        /// <summary>Playing or paused mid-play is not "playing"; a system that stopped emitting plays on while particles live.</summary>
        public bool isPlaying
        {
            get { return m_playing && !m_paused; }
        }

        public bool isPaused
        {
            get { return m_paused; }
        }

        public bool isStopped
        {
            get { return !m_playing && !m_paused; }
        }

        public bool isEmitting
        {
            get { return m_playing && !m_paused && m_emitting; }
        }

        public int particleCount
        {
            get { return m_particles.Count; }
        }

        /// <summary>Seconds into the current run of the duration.</summary>
        public float time
        {
            get { return m_time; }
            set { m_time = Mathf.Max(0.0f, value); }
        }

        public void Play()
        {
            Play(true);
        }

        /// <summary>Starts (or resumes when paused, or restarts emitting when stopping) this system and, withChildren, those below it.</summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.PlaySelf();
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_paused = true;
            }
        }

        public void Stop()
        {
            // Unity's Stop defaults to StopEmitting, which lets live particles die out; here both
            // Stop() and Stop(withChildren) clear them at once unless StopEmitting is passed.
            Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmittingAndClear)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.StopSelf(stopBehavior);
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_particles.Clear();
                if (ps.m_playing && !ps.m_emitting)
                {
                    ps.m_playing = false;
                }
            }
        }

        /// <summary>True while the system plays or has live particles (or, withChildren, one below it does).</summary>
        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if ((ps.m_playing && ps.m_emitting) || ps.m_particles.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Emits count particles at once; a stopped system runs them until they die.</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count && m_particles.Count < m_MaxParticles; i++)
            {
                AddParticle();
            }
            if (!m_playing && m_particles.Count > 0)
            {
                m_playing = true;
                m_emitting = false;
            }
        }

        /// <summary>Runs the system for t seconds now and leaves it paused, as Unity does; restart starts it over first.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (restart)
                {
                    ps.m_particles.Clear();
                    ps.m_time = 0.0f;
                    ps.m_emitAccumulator = 0.0f;
                    ps.m_playing = false;
                }
                if (!ps.m_playing)
                {
                    ps.m_playing = true;
                    ps.m_emitting = true;
                }
                ps.m_paused = false;
                // All of t goes through one Advance call. Unity's Simulate has a fourth argument,
                // fixedTimeStep, true by default, that makes it step by the fixed time step
                // instead.
                ps.Advance(t);
                ps.m_paused = true;
            }
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null)
            {
                return new[] { this };
            }
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        private void PlaySelf()
        {
            if (m_paused)
            {
                m_paused = false;
                if (m_playing)
                {
                    return;
                }
            }
            if (!m_playing || !m_emitting)
            {
                m_time = 0.0f;
                m_emitAccumulator = 0.0f;
            }
            m_playing = true;
            m_emitting = true;
        }

        private void StopSelf(ParticleSystemStopBehavior stopBehavior)
        {
            m_emitting = false;
            m_paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                m_particles.Clear();
            }
            if (m_particles.Count == 0)
            {
                m_playing = false;
            }
        }

        private void AddParticle()
        {
            if (m_random == null)
            {
                // Seeded once from m_RandomSeed, which is 0 unless serialized otherwise, so the
                // random lerp factors, and with them the start lifetimes, repeat on every run;
                // Unity by default picks a new seed automatically (useAutoRandomSeed).
                m_random = new System.Random(m_RandomSeed);
            }
            float normalizedTime = m_Duration > 0.0f ? m_time / m_Duration : 0.0f;
            float lifetime = m_StartLifetime.Evaluate(normalizedTime, (float)m_random.NextDouble());
            if (lifetime > 0.0f)
            {
                m_particles.Add(new Vector2(0.0f, lifetime));
            }
        }

        private void Advance(float deltaTime)
        {
            float dt = deltaTime * m_SimulationSpeed;
            if (dt <= 0.0f)
            {
                return;
            }
            for (int i = m_particles.Count - 1; i >= 0; i--)
            {
                Vector2 p = m_particles[i];
                p.x += dt;
                if (p.x >= p.y)
                {
                    m_particles.RemoveAt(i);
                }
                else
                {
                    m_particles[i] = p;
                }
            }
            if (m_emitting)
            {
                float remaining = dt;
                while (remaining > 0.0f && m_emitting)
                {
                    float step = Mathf.Min(remaining, m_Duration - m_time);
                    if (m_EmissionEnabled)
                    {
                        float rate = m_RateOverTime.Evaluate(m_Duration > 0.0f ? m_time / m_Duration : 0.0f, 0.5f);
                        m_emitAccumulator += rate * step;
                        int count = (int)m_emitAccumulator;
                        m_emitAccumulator -= count;
                        // Particles emitted here start at age 0, and the list was already aged by
                        // dt above, so none of them ages during this step. For example,
                        // Simulate(5) after a restart, at the default 10 a second and a 5 s
                        // duration, takes one step of 5 s, emits 50 and leaves all 50 at age 0,
                        // whereas Unity spreads the ages of particles emitted during a step across
                        // that step.
                        Emit(count);
                    }
                    m_time += step;
                    remaining -= step;
                    if (m_time >= m_Duration - 1e-6f)
                    {
                        if (m_Looping)
                        {
                            m_time = 0.0f;
                        }
                        else
                        {
                            m_time = m_Duration;
                            m_emitting = false;
                        }
                    }
                }
            }
            if (!m_emitting && m_particles.Count == 0)
            {
                m_playing = false;
            }
        }

        internal override void EngineEnable()
        {
            if (m_PlayOnAwake)
            {
                PlaySelf();
            }
        }

        /// <summary>A deactivated system stops and loses its particles.</summary>
        internal override void EngineDisable()
        {
            StopSelf(ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        void IEngineStep.EngineStep(float deltaTime)
        {
            if (m_playing && !m_paused && gameObject != null && gameObject.activeInHierarchy)
            {
                Advance(deltaTime);
            }
        }
    }
}
