// Stand-in for Unity's Random (UnityEngine): a seedable xorshift128 generator with Unity's Range/value/unit-shape helpers.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal int s0;
            internal int s1;
            internal int s2;
            internal int s3;
        }

        /// <summary>
        /// Every draw takes this lock, so calls from any thread go through; Unity's Random instead
        /// throws when it is called off the main thread.
        /// </summary>
        private static readonly object s_Lock = new object();
        private static uint s_X, s_Y, s_Z, s_W;

        static Random()
        {
            InitState(unchecked((int)DateTime.UtcNow.Ticks ^ Environment.TickCount));
        }

        /// <summary>Seeds the generator; the same seed always gives the same sequence.</summary>
        public static void InitState(int seed)
        {
            lock (s_Lock)
            {
                unchecked
                {
                    s_X = (uint)seed;
                    s_Y = s_X * 1812433253u + 1u;
                    s_Z = s_Y * 1812433253u + 1u;
                    s_W = s_Z * 1812433253u + 1u;
                }
            }
        }

        public static State state
        {
            get
            {
                lock (s_Lock)
                {
                    return new State { s0 = (int)s_X, s1 = (int)s_Y, s2 = (int)s_Z, s3 = (int)s_W };
                }
            }
            set
            {
                lock (s_Lock)
                {
                    s_X = (uint)value.s0; s_Y = (uint)value.s1; s_Z = (uint)value.s2; s_W = (uint)value.s3;
                }
            }
        }

        private static uint NextUInt()
        {
            lock (s_Lock)
            {
                uint t = s_X ^ (s_X << 11);
                s_X = s_Y; s_Y = s_Z; s_Z = s_W;
                s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
                return s_W;
            }
        }

        /// <summary>Random float in [0, 1], both ends inclusive.</summary>
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        /// <summary>Random float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>Random int in [minInclusive, maxExclusive); if max &lt; min the range is (max, min]; if equal returns min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)((long)minInclusive + NextUInt() % span);
            }
            if (minInclusive > maxExclusive)
            {
                uint span = (uint)((long)minInclusive - maxExclusive);
                return (int)((long)minInclusive - NextUInt() % span);
            }
            return minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * MathF.PI);
                float radius = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * MathF.PI);
                float r = MathF.Sqrt(MathF.Max(0f, 1f - z * z));
                return new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * MathF.Cbrt(value);

        /// <summary>
        /// Unity documents rotationUniform as a separate, uniformly distributed variant of this
        /// property; in this stub both give the same Shoemake draw.
        /// </summary>
        public static Quaternion rotation => rotationUniform;

        public static Quaternion rotationUniform
        {
            get
            {
                // Shoemake's uniform random rotation.
                float u1 = value, u2 = value * 2f * MathF.PI, u3 = value * 2f * MathF.PI;
                float a = MathF.Sqrt(1f - u1), b = MathF.Sqrt(u1);
                return new Quaternion(a * MathF.Sin(u2), a * MathF.Cos(u2), b * MathF.Sin(u3), b * MathF.Cos(u3));
            }
        }

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
            => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
            => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax,
                                     float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
