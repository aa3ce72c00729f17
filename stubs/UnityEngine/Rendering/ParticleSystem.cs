// Stand-in for UnityEngine.ParticleSystem: no particles, only the colour over lifetime set on it.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxGradient
        {
            public Gradient gradient;
            public Color color;

            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; color = Color.white; }
            public MinMaxGradient(Color color) { gradient = null; this.color = color; }

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // A view of the system's settings, as in Unity: setting a member on a copy of the module sets it on the system.
        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ColorOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient color
            {
                get => m_System.m_ColorOverLifetime;
                set => m_System.m_ColorOverLifetime = value;
            }
        }

        [SerializeField] private MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(Color.white);

        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        // Nothing is drawn: playing shows no particles.
        public void Play()
        {
        }
    }
}
