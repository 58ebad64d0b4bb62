using System;

namespace Audio
{
    /// <summary>
    /// Plays the game's sounds and music by name and switches the mixer snapshots.
    /// </summary>
    public class AudioService : SingletonMonoBehaviour<AudioService>
    {
        public void Play(string soundName)
        {
            throw new NotImplementedException();
        }

        public void Stop(string soundName)
        {
            throw new NotImplementedException();
        }

        public bool IsPlaying(string soundName)
        {
            throw new NotImplementedException();
        }

        public void LoadSettings()
        {
            throw new NotImplementedException();
        }

        public void SwitchSnapshot(string snapshotName)
        {
            throw new NotImplementedException();
        }
    }
}
