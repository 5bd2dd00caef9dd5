/*
 * Wraps a libvlc playback session: it holds the libvlc instance, the current media description and
 * a pixel buffer guarded by a mutex. It forwards pause, resume, stop, seek, volume and mute calls
 * to the media player held by videoInfo, and each of these calls does nothing when no media is
 * set. A GCHandle to this object gives an opaque pointer that can be resolved back to the player,
 * and Dispose releases the instance, the buffer and that handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SolreNix
{
    public delegate void EndReachedDelegate(object source);

    public class NativeVideoPlayer : IDisposable
    {
        public event EndReachedDelegate EndReached;

        internal NativeMediaInfo videoInfo;
        internal unsafe libvlc_instance_t* libvlc;
        internal unsafe libvlc_event_manager_t* eventMgr;

        // VLC Lib members
        internal double playPosition;
        internal float frameRate;
        internal unsafe byte* pixelBuffer;
        internal int pixelBufferSize;
        internal Mutex pixelBufferMutex;
        internal bool refreshVideoTexture;
        unsafe private void* thisPtr;

        bool initialized;

        #region Public methods

        public unsafe NativeVideoPlayer()
        {
            videoInfo = null;
            libvlc = null;
            playPosition = 0;
            pixelBuffer = null;
            refreshVideoTexture = false;
            initialized = false;
            // A normal GCHandle keeps this object reachable until Dispose frees it, and its IntPtr
            // can be turned back into the player with GCHandle.FromIntPtr.
            thisPtr = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(this));

            pixelBufferMutex = new Mutex();
        }

        unsafe internal void FireEndReachedEvent() 
        {
            // Copying to a local means a handler removed after the null check cannot leave a null
            // delegate to invoke.
            EndReachedDelegate handler = EndReached;
            if (handler != null)
            {
                handler(this);
            }
        }

        #endregion

        #region IDisposable Interface

        unsafe protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose Managed Resources
                if (initialized)
                {
                    // The instance is shared with NativeMediaInfo objects made from this player,
                    // so they must not use it after this release.
                    Module1.libvlc_release(libvlc);
                }

                // The fields are nulled after freeing so a second Dispose skips them.
                if (pixelBuffer != null) 
                {
                    Module1.delete((void*)pixelBuffer);
                    pixelBuffer = null;
                }

                if (thisPtr != null)
                {
                    GCHandle.FromIntPtr((IntPtr)thisPtr).Free();
                    thisPtr = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        unsafe public void Pause()
        {
            if (videoInfo != null && initialized)
            {
                Module1.libvlc_media_player_pause(videoInfo.mediaPlayer);
            }
        }

        unsafe public void Resume()
        {
            if (videoInfo != null && initialized)
            {
                Module1.libvlc_media_player_play(videoInfo.mediaPlayer);
            }
        }

        unsafe public void Stop()
        {
            if (videoInfo != null && initialized)
            {
                Module1.libvlc_media_player_stop(videoInfo.mediaPlayer);
            }
        }

        public double GetPosition()
        {
            if (videoInfo == null) return 0.0f;

            // Returns the cached value from the last SetPosition, not a fresh query of the media
            // player.
            return playPosition;
        }

        unsafe public void SetPosition(double newPosition)
        {
            if (videoInfo != null) 
            {
                playPosition = newPosition;
                // Converts seconds to milliseconds, so 2.5 becomes 2500.
                Module1.libvlc_media_player_set_time(videoInfo.mediaPlayer, (System.Int64)(1000 * newPosition));
            }
        }

        unsafe public float GetVolume()
        {
            if (videoInfo == null) return 0.0f;

            // libvlc reports volume in percent, so 75 becomes 0.75.
            return (float)((float)Module1.libvlc_audio_get_volume(videoInfo.mediaPlayer) / 100.0);
        }

        unsafe public void SetVolume(float newVolume)
        {
            if (videoInfo != null)
            {
                // Maps the 0 to 1 range back to percent and truncates, so 0.555 becomes 55.
                Module1.libvlc_audio_set_volume(videoInfo.mediaPlayer, (int)(newVolume * 100.0));
            }
        }

        unsafe public bool GetMuted()
        {
            if (videoInfo == null) return false;

            return (Module1.libvlc_audio_get_mute(videoInfo.mediaPlayer) != 0);
        }

        unsafe public void SetMuted(bool mute)
        {
            if (videoInfo != null)
            {
                Module1.libvlc_audio_set_mute(videoInfo.mediaPlayer, mute ? 1 : 0);
            }
        }

        #endregion
    }
}
