/*
 * Sets this object's AudioSource to the sound manager's global volume and plays it on wake.
 */
using UnityEngine;
using DigitalRuby.SoundManagerNamespace;

public class SourceAudioPlayOnAwake : MonoBehaviour {
    private void Awake() {
        AudioSource source = GetComponent<AudioSource>();
        source.volume = SoundManager.SoundVolume;
        source.Play();
    }
}
