// Engine stand-in for UnityEngine.ParticleSystem: nothing is drawn, but a system runs on simulated time:
// it emits for main.duration (for ever when looping) and stays alive until its last particles have lived
// main.startLifetime; Stop ends emission, Simulate steps it by hand and leaves it paused until Play.
// A system plays once unless main.loop is set (the game's effects are bursts that it waits out).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Behaviour
    {
        public struct MinMaxCurve
        {
            float min, max;

            public MinMaxCurve(float constant) { min = constant; max = constant; }
            public MinMaxCurve(float min, float max) { this.min = min; this.max = max; }

            internal float Max { get { return Math.Max(min, max); } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>The main settings; a view onto its system, so setting a value changes the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            /// <summary>Seconds of emission per cycle; set only while the system is stopped.</summary>
            public float duration
            {
                get { return system.durationSeconds; }
                set
                {
                    if (system.run.emitting) { Debug.LogError("Setting the duration while system is still playing is not supported."); return; }
                    system.durationSeconds = Math.Max(0.05f, value);
                }
            }
            public bool loop { get { return system.looping; } set { system.looping = value; } }
            public MinMaxCurve startSpeed { get { return system.speedCurve; } set { system.speedCurve = value; } }
            public MinMaxCurve startLifetime { get { return system.lifetimeCurve; } set { system.lifetimeCurve = value; } }
            public bool playOnAwake { get { return system.autoPlay; } set { system.autoPlay = value; } }
        }

        /// <summary>The emission settings; a view onto its system.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rateOverTime { get { return system.rateCurve; } set { system.rateCurve = value; } }
        }

        float durationSeconds = 5f;
        bool looping;
        MinMaxCurve speedCurve = new MinMaxCurve(5f);
        MinMaxCurve lifetimeCurve = new MinMaxCurve(5f);
        MinMaxCurve rateCurve = new MinMaxCurve(10f);
        bool autoPlay = true;

        // Run state (readonly holder: a copy made by Instantiate starts afresh).
        sealed class RunState
        {
            public bool emitting;            // started and still emitting
            public bool paused;
            public float clock;              // seconds since Play
            public float lastEmission = -1f; // clock time when emission ended (negative: nothing emitted)
        }

        readonly RunState run = new RunState();

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isPaused { get { return run.paused; } }

        /// <summary>Playing: not paused and emitting, or particles from the emission still alive.</summary>
        public bool isPlaying { get { return !run.paused && Alive; } }

        /// <summary>True while emitting or while emitted particles live (with the children's when asked).</summary>
        public bool IsAlive(bool withChildren = true)
        {
            if (Alive) return true;
            if (withChildren) foreach (var child in Children()) if (child.Alive) return true;
            return false;
        }

        bool Alive
        {
            get
            {
                if (run.emitting) return true;
                return run.lastEmission > 0f && rateCurve.Max > 0f && run.clock < run.lastEmission + lifetimeCurve.Max;
            }
        }

        void OnEnable() { if (autoPlay) Play(); }

        void OnDisable() { run.emitting = false; run.paused = false; run.lastEmission = -1f; }

        public void Play() { Play(true); }

        /// <summary>Starts (or, when paused, resumes) the system.</summary>
        public void Play(bool withChildren)
        {
            if (run.paused) run.paused = false;
            else if (!run.emitting) { run.clock = 0f; run.lastEmission = -1f; run.emitting = true; }
            if (withChildren) foreach (var child in Children()) child.Play(false);
        }

        public void Stop() { Stop(true); }

        /// <summary>Ends emission; the particles already out live on.</summary>
        public void Stop(bool withChildren)
        {
            if (run.emitting) { run.emitting = false; run.lastEmission = run.clock; }
            run.paused = false;
            if (withChildren) foreach (var child in Children()) child.Stop(false);
        }

        /// <summary>Steps the system by t seconds by hand (from the start when restart), leaving it paused.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            if (restart) { run.clock = 0f; run.lastEmission = -1f; run.emitting = true; }
            Step(t);
            run.paused = true;
            if (withChildren) foreach (var child in Children()) child.Simulate(t, false, restart);
        }

        IEnumerable<ParticleSystem> Children()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
                if (ps != this) yield return ps;
        }

        void Update()
        {
            if (!run.paused) Step(Time.deltaTime);
        }

        void Step(float dt)
        {
            if (!Alive) return;
            run.clock += dt;
            if (run.emitting && !looping && run.clock >= durationSeconds)
            {
                run.emitting = false;
                run.lastEmission = durationSeconds;
            }
        }
    }
}
