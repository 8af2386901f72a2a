// Stand-in for Unity's ParticleSystem (play state and stored module values) and Gradient (key interpolation).
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { World = 1 }

    public class ParticleSystem : Component
    {
        internal ParticleSystemSimulationSpace velocitySpace;
        internal MinMaxCurve velocityX, velocityZ;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only sets the flag; no particles are emitted or simulated, unlike Unity.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public struct MinMaxCurve
        {
            public float constantMax { get; set; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem system) { ps = system; }
            public ParticleSystemSimulationSpace space { get => ps.velocitySpace; set => ps.velocitySpace = value; }
            public MinMaxCurve x { get => ps.velocityX; set => ps.velocityX = value; }
            public MinMaxCurve z { get => ps.velocityZ; set => ps.velocityZ = value; }
        }
    }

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

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// The getters hand back the stored arrays themselves, so changing an element changes the
        /// gradient; Unity returns copies of the keys.
        /// </summary>
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            GradientColorKey[] ck = colorKeys;
            GradientAlphaKey[] ak = alphaKeys;
            Color c = ck == null || ck.Length == 0 ? Color.white : ck[ck.Length - 1].color;
            for (int i = 0; ck != null && i < ck.Length; i++)
                if (time <= ck[i].time) { c = i == 0 ? ck[0].color : Color.Lerp(ck[i - 1].color, ck[i].color, (time - ck[i - 1].time) / (ck[i].time - ck[i - 1].time)); break; }
            float a = ak == null || ak.Length == 0 ? 1f : ak[ak.Length - 1].alpha;
            for (int i = 0; ak != null && i < ak.Length; i++)
                if (time <= ak[i].time) { a = i == 0 ? ak[0].alpha : Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, (time - ak[i - 1].time) / (ak[i].time - ak[i - 1].time)); break; }
            c.a = a;
            return c;
        }
    }
}
