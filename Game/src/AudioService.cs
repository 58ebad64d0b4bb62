using System.Collections.Generic;
using UnityEngine;

namespace Audio
{
    /// <summary>
    /// Plays the game's sounds and music by name and switches the mixer snapshots.
    /// </summary>
    /// <remarks>
    /// Nothing is heard here: the service keeps which music, sounds and snapshot play. A sound plays for a second;
    /// music ("music_…") plays until another music or Stop replaces it, and is silent while music is off.
    /// </remarks>
    public class AudioService : SingletonMonoBehaviour<AudioService>
    {
        const float SoundSeconds = 1f;

        readonly Dictionary<string, float> soundsUntil = new Dictionary<string, float>();
        bool isMusicOn = true;
        bool isSoundOn = true;

        /// <summary>
        /// The music chosen to play, heard while music is on.
        /// </summary>
        public string Music { get; private set; }

        public string Snapshot { get; private set; }

        public void Play(string soundName)
        {
            if (soundName.StartsWith("music_"))
            {
                Music = soundName;
                Debug.Log("Music: " + soundName + (isMusicOn ? "" : " (music off)"));
            }
            else if (isSoundOn)
            {
                soundsUntil[soundName] = Time.time + SoundSeconds;
            }
        }

        public void Stop(string soundName)
        {
            if (soundName == Music)
            {
                Music = null;
            }
            soundsUntil.Remove(soundName);
        }

        public bool IsPlaying(string soundName)
        {
            float until;
            return (soundName == Music && isMusicOn) || (soundsUntil.TryGetValue(soundName, out until) && until > Time.time);
        }

        void Start()
        {
            LoadSettings();
        }

        /// <summary>
        /// Applies the player's music and sound choices.
        /// </summary>
        public void LoadSettings()
        {
            isMusicOn = SingletonMonoBehaviour<Player>.Instance.cache.isMusicOn;
            isSoundOn = SingletonMonoBehaviour<Player>.Instance.cache.isSoundOn;
            if (!isSoundOn)
            {
                soundsUntil.Clear();
            }
            Debug.Log("Audio: music " + (isMusicOn ? "on" : "off") + ", sound " + (isSoundOn ? "on" : "off"));
        }

        public void SwitchSnapshot(string snapshotName)
        {
            Snapshot = snapshotName;
        }
    }
}
