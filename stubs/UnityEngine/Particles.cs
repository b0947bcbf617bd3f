// Stand-in for UnityEngine (Unity engine): ParticleSystem with plain-holder modules (nothing is simulated or drawn).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        internal bool playing;
        public MainModule mainModule = new MainModule();
        public EmissionModule emissionModule = new EmissionModule();

        public MainModule main => mainModule;
        public EmissionModule emission => emissionModule;
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public void Play() => playing = true;
        /// <summary>
        /// withChildren is ignored and child systems are not started, where Unity also plays the
        /// children when it is true.
        /// </summary>
        public void Play(bool withChildren) => playing = true;
        public void Stop() => playing = false;
        public void Stop(bool withChildren) => playing = false;
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public int subEmittersTriggered;
        public void TriggerSubEmitter(int subEmitterIndex) => subEmittersTriggered++;

        // Unity's modules are structs that write through to their system; here they are shared holder objects.
        [System.Serializable]
        public class MainModule
        {
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public MinMaxCurve startLifetime = 5f;
            public float startLifetimeMultiplier { get => startLifetime.constant; set => startLifetime.constant = value; }
            public float startSizeMultiplier = 1f;
        }

        [System.Serializable]
        public class EmissionModule
        {
            public MinMaxCurve rateOverTime = 10f;
            public Burst[] bursts = new Burst[0];
            public void SetBurst(int index, Burst burst)
            {
                if (index >= bursts.Length) System.Array.Resize(ref bursts, index + 1);
                bursts[index] = burst;
            }
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
