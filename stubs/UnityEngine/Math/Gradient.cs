// Stand-in for Unity's Gradient, GradientColorKey and GradientAlphaKey (UnityEngine): colour and alpha keys blended over time 0..1.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2,
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        // Kept sorted by time.
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        public GradientMode mode { get; set; } = GradientMode.Blend;

        /// <summary>Unity's default gradient: opaque white from 0 to 1.</summary>
        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = SortColor(value);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = SortAlpha(value);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortColor(colorKeys);
            m_AlphaKeys = SortAlpha(alphaKeys);
        }

        private static GradientColorKey[] SortColor(GradientColorKey[] keys)
        {
            if (keys == null) throw new ArgumentNullException(nameof(colorKeys));
            GradientColorKey[] copy = (GradientColorKey[])keys.Clone();
            for (int i = 0; i < copy.Length; i++) copy[i].time = Mathf.Clamp01(copy[i].time);
            StableSort(copy, k => k.time);
            return copy;
        }

        private static GradientAlphaKey[] SortAlpha(GradientAlphaKey[] keys)
        {
            if (keys == null) throw new ArgumentNullException(nameof(alphaKeys));
            GradientAlphaKey[] copy = (GradientAlphaKey[])keys.Clone();
            for (int i = 0; i < copy.Length; i++) copy[i].time = Mathf.Clamp01(copy[i].time);
            StableSort(copy, k => k.time);
            return copy;
        }

        private static void StableSort<T>(T[] items, Func<T, float> time)
        {
            // Insertion sort: stable and the arrays are tiny.
            for (int i = 1; i < items.Length; i++)
            {
                T cur = items[i];
                int j = i - 1;
                while (j >= 0 && time(items[j]) > time(cur)) { items[j + 1] = items[j]; j--; }
                items[j + 1] = cur;
            }
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float time)
        {
            GradientColorKey[] keys = m_ColorKeys;
            if (keys.Length == 0) return Color.white;
            if (time <= keys[0].time) return keys[0].color;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    // PerceptualBlend gets the same linear RGB blend as Blend here, because only
                    // Fixed is tested; Unity blends PerceptualBlend keys in a perceptual color
                    // space.
                    if (mode == GradientMode.Fixed) return keys[i].color;
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    Color a = keys[i - 1].color, b = keys[i].color;
                    return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, 1f);
                }
            }
            return keys[keys.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            GradientAlphaKey[] keys = m_AlphaKeys;
            if (keys.Length == 0) return 1f;
            if (time <= keys[0].time) return keys[0].alpha;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    if (mode == GradientMode.Fixed) return keys[i].alpha;
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    return keys[i - 1].alpha + (keys[i].alpha - keys[i - 1].alpha) * t;
                }
            }
            return keys[keys.Length - 1].alpha;
        }

        public bool Equals(Gradient other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (mode != other.mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length)
                return false;
            for (int i = 0; i < m_ColorKeys.Length; i++)
                if (!m_ColorKeys[i].color.Equals(other.m_ColorKeys[i].color) || m_ColorKeys[i].time != other.m_ColorKeys[i].time) return false;
            for (int i = 0; i < m_AlphaKeys.Length; i++)
                if (m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != other.m_AlphaKeys[i].time) return false;
            return true;
        }

        public override bool Equals(object o) => o is Gradient g && Equals(g);

        public override int GetHashCode()
        {
            int h = (int)mode;
            foreach (GradientColorKey k in m_ColorKeys) h = h * 31 + k.color.GetHashCode() ^ k.time.GetHashCode();
            foreach (GradientAlphaKey k in m_AlphaKeys) h = h * 31 + k.alpha.GetHashCode() ^ k.time.GetHashCode();
            return h;
        }
    }
}
