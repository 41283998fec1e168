// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine): a keyframed float curve evaluated with cubic Hermite (or weighted Bezier) segments.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WeightedMode
    {
        None = 0,
        In = 1,
        Out = 2,
        Both = 3,
    }

    [Serializable]
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;
        private int m_WeightedMode;
        private float m_InWeight;
        private float m_OutWeight;

        public Keyframe(float time, float value)
        {
            m_Time = time; m_Value = value;
            m_InTangent = 0f; m_OutTangent = 0f;
            m_WeightedMode = 0; m_InWeight = 0f; m_OutWeight = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value;
            m_InTangent = inTangent; m_OutTangent = outTangent;
            m_WeightedMode = 0; m_InWeight = 0f; m_OutWeight = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            m_Time = time; m_Value = value;
            m_InTangent = inTangent; m_OutTangent = outTangent;
            m_WeightedMode = (int)WeightedMode.Both; m_InWeight = inWeight; m_OutWeight = outWeight;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
        public float inWeight { get => m_InWeight; set => m_InWeight = value; }
        public float outWeight { get => m_OutWeight; set => m_OutWeight = value; }
        public WeightedMode weightedMode { get => (WeightedMode)m_WeightedMode; set => m_WeightedMode = (int)value; }

        public override string ToString()
            => "Keyframe(time: " + m_Time + ", value: " + m_Value + ", in: " + m_InTangent + ", out: " + m_OutTangent + ")";
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private const float DefaultWeight = 1f / 3f;

        // Always kept sorted by time.
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            SetKeys(keys);
        }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set => SetKeys(value);
        }

        public int length => m_Keys.Count;

        public Keyframe this[int index] => m_Keys[index];

        private void SetKeys(Keyframe[] keys)
        {
            m_Keys.Clear();
            if (keys == null) return;
            m_Keys.AddRange(keys);
            SortKeys();
        }

        private void SortKeys()
        {
            // Stable sort by time (List.Sort is unstable).
            Keyframe[] arr = m_Keys.ToArray();
            int[] order = new int[arr.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (a, b) =>
            {
                int c = arr[a].time.CompareTo(arr[b].time);
                return c != 0 ? c : a.CompareTo(b);
            });
            m_Keys.Clear();
            foreach (int i in order) m_Keys.Add(arr[i]);
        }

        private int IndexOfTime(float time)
        {
            for (int i = 0; i < m_Keys.Count; i++)
                if (m_Keys[i].time == time) return i;
            return -1;
        }

        private int InsertSorted(Keyframe key)
        {
            int index = 0;
            while (index < m_Keys.Count && m_Keys[index].time < key.time) index++;
            m_Keys.Insert(index, key);
            return index;
        }

        /// <summary>Adds a key keeping the curve's current shape (tangent = current slope). Returns -1 if a key already exists at that time.</summary>
        public int AddKey(float time, float value)
        {
            if (IndexOfTime(time) >= 0) return -1;
            float slope = 0f;
            if (m_Keys.Count >= 2 && time > m_Keys[0].time && time < m_Keys[m_Keys.Count - 1].time)
            {
                const float h = 1e-4f;
                slope = (Evaluate(time + h) - Evaluate(time - h)) / (2f * h);
                if (float.IsNaN(slope) || float.IsInfinity(slope)) slope = 0f;
            }
            return InsertSorted(new Keyframe(time, value, slope, slope));
        }

        /// <summary>Adds a key. Returns its index, or -1 if a key already exists at that time.</summary>
        public int AddKey(Keyframe key)
        {
            if (IndexOfTime(key.time) >= 0) return -1;
            return InsertSorted(key);
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            if (float.IsNaN(time)) return float.NaN;

            Keyframe first = m_Keys[0], last = m_Keys[n - 1];
            // Times outside the keys always clamp to the end values here; this class has no
            // preWrapMode or postWrapMode, which Unity uses to loop or ping-pong the curve.
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;

            // Binary search for the segment [lo, lo+1] containing time.
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (m_Keys[mid].time <= time) lo = mid; else hi = mid;
            }
            return EvaluateSegment(m_Keys[lo], m_Keys[hi], time);
        }

        private static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;

            float m0 = k0.outTangent, m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1) || float.IsNaN(m0) || float.IsNaN(m1))
                return k0.value; // stepped (constant) tangent

            bool outWeighted = (k0.weightedMode & WeightedMode.Out) != 0;
            bool inWeighted = (k1.weightedMode & WeightedMode.In) != 0;
            if (outWeighted || inWeighted)
            {
                float w0 = outWeighted ? k0.outWeight : DefaultWeight;
                float w1 = inWeighted ? k1.inWeight : DefaultWeight;
                return EvaluateWeighted(k0, k1, w0, w1, time);
            }

            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }

        // Cubic Bezier whose control points sit at weight * segment length along each tangent; time is solved for numerically.
        private static float EvaluateWeighted(Keyframe k0, Keyframe k1, float w0, float w1, float time)
        {
            float dt = k1.time - k0.time;
            float x0 = 0f, x1 = w0, x2 = 1f - w1, x3 = 1f;
            float y0 = k0.value, y1 = k0.value + w0 * dt * k0.outTangent;
            float y2 = k1.value - w1 * dt * k1.inTangent, y3 = k1.value;
            float target = (time - k0.time) / dt;

            float Bez(float a, float b, float c, float d, float u)
            {
                float iu = 1f - u;
                return iu * iu * iu * a + 3f * iu * iu * u * b + 3f * iu * u * u * c + u * u * u * d;
            }

            // Bisection on x(u) (monotonic when weights are in [0, 1]).
            float lo = 0f, hi = 1f, uMid = target;
            for (int i = 0; i < 40; i++)
            {
                uMid = 0.5f * (lo + hi);
                float x = Bez(x0, x1, x2, x3, uMid);
                if (MathF.Abs(x - target) < 1e-6f) break;
                if (x < target) lo = uMid; else hi = uMid;
            }
            return Bez(y0, y1, y2, y3, uMid);
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => Linear(timeStart, value, timeEnd, value);

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (m_Keys.Count != other.m_Keys.Count) return false;
            for (int i = 0; i < m_Keys.Count; i++)
                if (!m_Keys[i].Equals(other.m_Keys[i])) return false;
            return true;
        }

        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);

        public override int GetHashCode()
        {
            int h = 17;
            foreach (Keyframe k in m_Keys) h = h * 31 + k.GetHashCode();
            return h;
        }
    }
}
