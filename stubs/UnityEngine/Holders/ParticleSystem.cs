// Stand-in for UnityEngine.ParticleSystem: keeps its play state and main settings; no particle is ever emitted.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool mPlaying;
        private bool mPaused;
        private float mStartTime;
        private float mDuration = 5f;
        private bool mLoop = true;
        private float mSimulationSpeed = 1f;

        /// <summary>One particle's state, as Get/SetParticles hand them over.</summary>
        public struct Particle
        {
            public float remainingLifetime { get; set; }
        }

        /// <summary>The main settings, written through to the system they came from.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem mSystem;

            internal MainModule(ParticleSystem system)
            {
                mSystem = system;
            }

            public float simulationSpeed
            {
                get { return mSystem.mSimulationSpeed; }
                set { mSystem.mSimulationSpeed = value; }
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        /// <summary>Nothing is emitted here.</summary>
        public int particleCount
        {
            get { return 0; }
        }

        /// <summary>Playing from Play until Stop, or until its duration (at its speed) has passed when it does not loop.</summary>
        public bool isPlaying
        {
            get
            {
                if (!mPlaying || mPaused)
                {
                    return false;
                }
                if (!mLoop && (Time.time - mStartTime) * mSimulationSpeed >= mDuration)
                {
                    mPlaying = false;
                }
                return mPlaying;
            }
        }

        public float time
        {
            get { return mPlaying ? (Time.time - mStartTime) * mSimulationSpeed : 0f; }
        }

        private ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (!ps.mPlaying || ps.mPaused)
                {
                    ps.mStartTime = Time.time;
                }
                ps.mPlaying = true;
                ps.mPaused = false;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.mPlaying = false;
                ps.mPaused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.mPaused = ps.mPlaying;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>Removes all particles: there are none.</summary>
        public void Clear(bool withChildren)
        {
        }

        /// <summary>Fast-forwards the system: with no particles, it only starts it playing.</summary>
        public void Simulate(float t, bool withChildren)
        {
            Simulate(t, withChildren, true);
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.mPlaying = true;
                ps.mPaused = true;
                ps.mStartTime = Time.time - t;
            }
        }

        public int GetParticles(Particle[] particles)
        {
            return 0;
        }

        public void SetParticles(Particle[] particles, int size)
        {
        }
    }
}
