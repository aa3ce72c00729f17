// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey: colour and alpha keys blended linearly.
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

        public Color Evaluate(float time)
        {
            Color c = Blend(m_ColorKeys, time, k => k.time, (a, b, t) => Color.Lerp(a.color, b.color, t), Color.white);
            c.a = Blend(m_AlphaKeys, time, k => k.time, (a, b, t) => Mathf.Lerp(a.alpha, b.alpha, t), 1f);
            return c;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            T[] copy = (T[])(keys ?? new T[0]).Clone();
            Array.Sort(copy, (p, q) => time(p).CompareTo(time(q)));
            return copy;
        }

        private static R Blend<T, R>(T[] keys, float time, Func<T, float> keyTime, Func<T, T, float, R> lerp, R none)
        {
            if (keys.Length == 0) return none;
            if (time <= keyTime(keys[0])) return lerp(keys[0], keys[0], 0f);
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keyTime(keys[i]))
                {
                    float t0 = keyTime(keys[i - 1]), t1 = keyTime(keys[i]);
                    return lerp(keys[i - 1], keys[i], t1 > t0 ? (time - t0) / (t1 - t0) : 1f);
                }
            }
            T last = keys[keys.Length - 1];
            return lerp(last, last, 0f);
        }
    }
}
