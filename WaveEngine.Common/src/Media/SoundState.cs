namespace WaveEngine.Common.Media
{
    /// <summary>
    /// Playback state of a sound instance.
    /// </summary>
    public enum SoundState
    {
        Playing,
        Paused,
        Stopped
    }
}
