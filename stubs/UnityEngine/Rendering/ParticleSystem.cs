// Stand-in for UnityEngine.ParticleSystem (Unity 6 engine API), values only: no particles are
// simulated; Play makes the system alive for its duration (1 s) of scaled time, Stop ends it.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>Seconds a Play keeps the system alive.</summary>
        float duration = 1f;

        [NonSerialized]
        float _aliveUntil = float.NegativeInfinity;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system._aliveUntil = Time.time + system.duration;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system._aliveUntil = float.NegativeInfinity;
        }

        /// <summary>True while a Play's duration has not passed (for this system or, with children, any below it).</summary>
        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (Time.time < system._aliveUntil)
                    return true;
            }
            return false;
        }

        ParticleSystem[] Systems(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
