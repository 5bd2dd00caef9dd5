/*
 * Music playback started by Play with a MusicInfo, then paused, resumed or stopped. State reports
 * a MusicState, and mute, repeat, volume and enable are settable.
 */
using System;

namespace WaveEngine.Common.Media
{
    public interface IMusicPlayer : IDisposable
    {
        MusicState State { get; }

        bool IsMuted { get; set; }

        bool IsRepeat { get; set; }

        float Volume { get; set; }

        bool MusicEnabled { get; set; }

        void Play(MusicInfo music);

        void Resume();

        void Stop();

        void Pause();

        void OnActivated();

        void OnDeactivated();
    }
}
