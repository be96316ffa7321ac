// Engine stand-in for UnityEngine.AudioSource and AudioClip: no sound is made, but playback is timed on
// the simulated clock: isPlaying holds from Play until the clip's length has passed (at the source's pitch),
// or for as long as loop is set; one-shots count as playing until they end. A placeholder clip lasts 1 s.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int sampleCount;
        int channelCount;
        int sampleRate;
        float[] data;

        // A blank placeholder (an asset named by the game): one second of silence.
        internal AudioClip() : this(44100, 1, 44100) { }

        AudioClip(int lengthSamples, int channels, int frequency)
        {
            sampleCount = Math.Max(0, lengthSamples);
            channelCount = Math.Max(1, channels);
            sampleRate = Math.Max(1, frequency);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip(lengthSamples, channels, frequency) { name = name, data = new float[lengthSamples * channels] };
        }

        public float length { get { return (float)sampleCount / sampleRate; } }
        public int frequency { get { return sampleRate; } }

        /// <summary>Writes samples (interleaved by channel) from offsetSamples on.</summary>
        public bool SetData(float[] values, int offsetSamples)
        {
            if (values == null) throw new ArgumentNullException("values");
            if (data == null) data = new float[sampleCount * channelCount];
            int start = offsetSamples * channelCount;
            if (start < 0 || start > data.Length) return false;
            Array.Copy(values, 0, data, start, Math.Min(values.Length, data.Length - start));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip sourceClip;
        float sourceVolume = 1f;
        float sourcePitch = 1f;
        bool looping;
        bool muted;
        bool autoPlay = true;
        // Playback state (readonly holder: a copy made by Instantiate starts silent).
        sealed class Playback
        {
            public bool playing, paused;
            public float position;
            public readonly List<float> oneShots = new List<float>(); // seconds left of each one-shot
        }

        readonly Playback run = new Playback();

        public AudioClip clip { get { return sourceClip; } set { sourceClip = value; } }
        public float volume { get { return sourceVolume; } set { sourceVolume = Mathf.Clamp01(value); } }
        public float pitch { get { return sourcePitch; } set { sourcePitch = Mathf.Clamp(value, -3f, 3f); } }
        public bool loop { get { return looping; } set { looping = value; } }
        public bool playOnAwake { get { return autoPlay; } set { autoPlay = value; } }

        /// <summary>True while the clip plays (not paused) or a one-shot is still sounding.</summary>
        public bool isPlaying { get { return (run.playing && !run.paused) || run.oneShots.Count > 0; } }

        /// <summary>Playback position in seconds within the clip.</summary>
        public float time
        {
            get { return run.position; }
            set { run.position = sourceClip == null ? 0f : Mathf.Clamp(value, 0f, sourceClip.length); }
        }

        /// <summary>Playback position in samples of the clip.</summary>
        public int timeSamples
        {
            get { return sourceClip == null ? 0 : (int)(run.position * sourceClip.frequency); }
            set { time = sourceClip == null ? 0f : (float)value / sourceClip.frequency; }
        }

        void OnEnable() { if (autoPlay && sourceClip != null) Play(); }

        void OnDisable()
        {
            run.playing = false;
            run.paused = false;
            run.position = 0f;
            run.oneShots.Clear();
        }

        public void Play()
        {
            if (sourceClip == null) return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            run.playing = true;
            run.paused = false;
            run.position = sourcePitch < 0f ? sourceClip.length : 0f;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            float rate = Math.Abs(sourcePitch);
            run.oneShots.Add(rate == 0f ? float.PositiveInfinity : clip.length / rate);
        }

        public void Stop()
        {
            run.playing = false;
            run.paused = false;
            run.position = 0f;
            run.oneShots.Clear();
        }

        public void Pause() { if (run.playing) run.paused = true; }

        public void UnPause() { run.paused = false; }

        // Audio runs on unscaled time, as sound does not follow Time.timeScale.
        void Update()
        {
            float dt = Time.unscaledDeltaTime;
            for (int i = run.oneShots.Count - 1; i >= 0; i--)
            {
                run.oneShots[i] -= dt;
                if (run.oneShots[i] <= 0f) run.oneShots.RemoveAt(i);
            }
            if (!run.playing || run.paused || sourceClip == null) return;
            float length = sourceClip.length;
            run.position += dt * sourcePitch;
            if (run.position >= 0f && run.position < length) return;
            if (looping && length > 0f)
            {
                run.position %= length;
                if (run.position < 0f) run.position += length;
            }
            else Stop();
        }
    }
}
