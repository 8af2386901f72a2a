// Stand-in for UnityEngine.Random: Unity's xorshift128 generator, seeded as InitState does.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint sx, sy, sz, sw;

        static Random() { ResetState(); }
        internal static void ResetState() { InitState(0); }

        public static void InitState(int seed)
        {
            sx = (uint)seed;
            sy = sx * 1812433253U + 1U;
            sz = sy * 1812433253U + 1U;
            sw = sz * 1812433253U + 1U;
        }

        static uint Next()
        {
            uint t = sx ^ (sx << 11);
            sx = sy; sy = sz; sz = sw;
            return sw = (sw ^ (sw >> 19)) ^ (t ^ (t >> 8));
        }
        static float NextFloat() => (Next() & 0x007FFFFF) * (1.0f / 8388607.0f);

        public static float value => NextFloat();
        public static float Range(float min, float max)
        {
            float t = NextFloat();
            return min * t + (1.0F - t) * max;
        }
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(Next() % (uint)(max - min)) + min;
            if (min > max) return min - (int)(Next() % (uint)(min - max));
            return min;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1.0f, 1.0f), a = Range(0.0f, 2.0f * Mathf.PI);
                float r = (float)Math.Sqrt(1.0f - z * z);
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(Range(0.0f, 1.0f), 1.0f / 3.0f);
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0.0f, 2.0f * Mathf.PI);
                return new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * (float)Math.Pow(Range(0.0f, 1.0f), 0.5f);
            }
        }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }
}
