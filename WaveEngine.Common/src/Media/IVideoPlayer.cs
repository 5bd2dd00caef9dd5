/*
 * Video playback: VideoInfoFromPath makes an IVideoInfo, Play takes it, and Video, State and
 * VideoTexture report on it afterwards. Update takes a game time, and three events cover
 * completion, errors and the video texture.
 */
using System;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Common.Media
{
    public interface IVideoPlayer : IDisposable
    {
        bool IsLooped
        {
            get; set;
        }

        bool IsMuted
        {
            get; set;
        }

        float Volume
        {
            get; set;
        }

        TimeSpan PlayPosition
        {
            get; set;
        }

        IVideoInfo Video
        {
            get;
        }

        VideoState State
        {
            get;
        }

        VideoTexture VideoTexture
        {
            get;
        }

        event EventHandler OnComplete;
        event EventHandler OnError;
        event EventHandler OnVideoTexture;

        bool IsVideoSupported
        {
            get;
        }

        void Play(IVideoInfo video);

        void Pause();

        void Resume();

        void Stop();

        IVideoInfo VideoInfoFromPath(string path);

        void Update(TimeSpan gameTime);
    }
}
