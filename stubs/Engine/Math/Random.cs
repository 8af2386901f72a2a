// Stand-in for UnityEngine.Random: Unity's xorshift128 generator, seeded as InitState does.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint sx, sy, sz, sw;

        /// <summary>
        /// The generator starts from seed 0 when first used, so every run gives the same sequence;
        /// Unity seeds from a varying value at startup.
        /// </summary>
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
    }
}
