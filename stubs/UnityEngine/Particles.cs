// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// a ParticleSystem keeps its play state and module settings (modules write through); no particles exist.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        bool playing;
        Color startColor = Color.white;
        bool emissionEnabled = true;
        float rateOverTime = 10;
        Vector3 shapeScale = Vector3.one;
        float shapeRadius = 1;
        Mesh shapeMesh;

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Only the gradient's constant color is stored, so any gradient or random mode that
            /// Unity's MinMaxGradient can carry is lost.
            /// </summary>
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value.color; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value.constant; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
            public Mesh mesh { get => ps.shapeMesh; set => ps.shapeMesh = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public uint randomSeed { get; set; }
        public bool isPlaying => playing;
        public bool isStopped => !playing;

        public void Play() => Play(true);
        public void Play(bool withChildren) => ForEach(withChildren, p => p.playing = true);
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        /// <summary>
        /// stopBehavior is ignored and only the playing flag turns off, whereas Unity's
        /// StopEmittingAndClear also removes live particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => ForEach(withChildren, p => p.playing = false);
        public void Clear() { }
        public void Clear(bool withChildren) { }
        /// <summary>
        /// Emits nothing, whereas Unity spawns count particles at once.
        /// </summary>
        public void Emit(int count) { }

        void ForEach(bool withChildren, Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
    }
}
