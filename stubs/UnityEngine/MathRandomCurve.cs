// Stand-in for the Unity engine: UnityEngine.Random and AnimationCurve/Keyframe.
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        // One shared generator.
        static readonly System.Random Generator = new System.Random();

        // [0, 1], both ends included.
        public static float value => Generator.Next(0, 16777217) / 16777216f;

        // Integer range: max is excluded (returns min when max <= min).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return Generator.Next(minInclusive, maxExclusive);
        }

        // Float range: both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        /// <summary>
        /// Unlike Unity, where keys returns a copy of the keys, this is the stored array itself, so
        /// changing an element changes the curve and an array assigned here is not sorted.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
            Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        // Keys made from (time, value) have flat tangents, so each segment is a Hermite ease (smoothstep);
        // outside the key range the curve holds its end values.
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe k1 = keys[i];
                if (time > k1.time) continue;
                Keyframe k0 = keys[i - 1];
                float span = k1.time - k0.time;
                if (span <= 0f) return k1.value;
                return Mathf.SmoothStep(k0.value, k1.value, (time - k0.time) / span);
            }
            return last.value;
        }
    }
}
