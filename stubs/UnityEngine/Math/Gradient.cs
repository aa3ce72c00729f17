// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey: a gradient's colour and alpha keys, in time order.
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = Sorted(colorKeys, k => k.time);
            m_AlphaKeys = Sorted(alphaKeys, k => k.time);
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            T[] copy = (T[])(keys ?? new T[0]).Clone();
            Array.Sort(copy, (p, q) => time(p).CompareTo(time(q)));
            return copy;
        }
    }
}
