// Stand-in for DigitalRuby's SoundManager (namespace DigitalRuby.SoundManagerNamespace), with the
// members this game's customised copy has: one-shots at a random pitch, one looping music at a time
// (the previous one fades out, the new one fades in), volume settings, pause/resume of the music it
// started. It drives UnityEngine.AudioSource; the fades run on the simulated clock.
using System.Collections;
using System.Collections.Generic;
using PluginStandIns;
using UnityEngine;

namespace DigitalRuby.SoundManagerNamespace
{
    public static class SoundManager
    {
        sealed class Music
        {
            public AudioSource source;
            public float volumeScale;
            public Coroutine fade;
            public bool pausedByManager;
            public bool fadingOut;
        }

        static readonly List<Music> music = new List<Music>();
        static float soundVolume = 1f;
        static float musicVolume = 1f;

        /// <summary>Scales every one-shot (0..1).</summary>
        public static float SoundVolume
        {
            get { return soundVolume; }
            set { soundVolume = Mathf.Clamp01(value); }
        }

        /// <summary>Scales the looping music (0..1); the music playing now follows at once.</summary>
        public static float MusicVolume
        {
            get { return musicVolume; }
            set
            {
                musicVolume = Mathf.Clamp01(value);
                Prune();
                foreach (var m in music)
                {
                    if (m.fade == null) m.source.volume = m.volumeScale * musicVolume;
                }
            }
        }

        /// <summary>Plays clip once on source at volumeScale * SoundVolume and a pitch picked in [lowPitch, highPitch].</summary>
        public static void PlayOneShotSound(AudioSource source, AudioClip clip, float volumeScale, float lowPitch, float highPitch)
        {
            if (source == null || clip == null) return;
            float low = Mathf.Min(lowPitch, highPitch), high = Mathf.Max(lowPitch, highPitch);
            source.pitch = low == high ? low : Random.Range(low, high);
            source.PlayOneShot(clip, volumeScale * soundVolume);
        }

        /// <summary>
        /// Loops source's clip at volumeScale * MusicVolume, fading in over fadeSeconds while any other
        /// music fades out and stops. persist keeps the music's object across scene loads; otherwise the
        /// music ends with its object.
        /// </summary>
        public static void PlayLoopingMusic(AudioSource source, float volumeScale, float fadeSeconds, bool persist)
        {
            if (source == null) return;
            Prune();
            foreach (var other in music.ToArray())
            {
                if (other.source == source) continue;
                FadeOutAndStop(other, fadeSeconds);
            }
            var entry = music.Find(m => m.source == source);
            if (entry == null)
            {
                entry = new Music { source = source };
                music.Add(entry);
            }
            entry.volumeScale = volumeScale;
            entry.pausedByManager = false;
            entry.fadingOut = false;
            StopFade(entry);
            if (persist) Object.DontDestroyOnLoad(source.transform.root.gameObject);

            source.loop = true;
            float target = volumeScale * musicVolume;
            if (fadeSeconds > 0f)
            {
                source.volume = 0f;
                source.Play();
                entry.fade = PluginRunner.Run(Fade(entry, 0f, target, fadeSeconds, false));
            }
            else
            {
                source.volume = target;
                source.Play();
            }
        }

        /// <summary>Pauses every music this manager started that is playing now.</summary>
        public static void PauseAllMusic()
        {
            Prune();
            foreach (var m in music)
            {
                if (m.source.isPlaying)
                {
                    m.source.Pause();
                    m.pausedByManager = true;
                }
            }
        }

        /// <summary>Resumes the music PauseAllMusic paused.</summary>
        public static void ResumeAllMusic()
        {
            Prune();
            foreach (var m in music)
            {
                if (m.pausedByManager)
                {
                    m.source.UnPause();
                    m.pausedByManager = false;
                }
            }
        }

        static void FadeOutAndStop(Music entry, float seconds)
        {
            if (entry.fadingOut) return;
            StopFade(entry);
            entry.fadingOut = true;
            if (seconds > 0f && entry.source.isActiveAndEnabled)
            {
                entry.fade = PluginRunner.Run(Fade(entry, entry.source.volume, 0f, seconds, true));
            }
            else
            {
                entry.source.Stop();
                music.Remove(entry);
            }
        }

        static IEnumerator Fade(Music entry, float from, float to, float seconds, bool stopAtEnd)
        {
            float elapsed = 0f;
            while (elapsed < seconds)
            {
                if (entry.source == null) yield break;
                entry.source.volume = Mathf.Lerp(from, to, elapsed / seconds);
                yield return null;
                elapsed += Time.unscaledDeltaTime;
            }
            entry.fade = null;
            if (entry.source == null) yield break;
            entry.source.volume = to;
            if (stopAtEnd)
            {
                entry.source.Stop();
                music.Remove(entry);
            }
        }

        static void StopFade(Music entry)
        {
            if (entry.fade != null) PluginRunner.Stop(entry.fade);
            entry.fade = null;
        }

        static void Prune()
        {
            music.RemoveAll(m => m.source == null);
        }

        internal static void ResetStandIn()
        {
            music.Clear();
            soundVolume = 1f;
            musicVolume = 1f;
        }
    }
}
