/*
 * Holds what a player's media has in common: the libvlc instance borrowed from the owning
 * NativeVideoPlayer, a media player pointer that subclasses use, and the frame width and height.
 * The Dispose pattern here releases nothing itself and leaves cleanup to overrides.
 */
using System;

namespace SolreNix
{
    public class NativeMediaInfo : IDisposable
    {
        internal unsafe libvlc_instance_t* libvlc;
        internal unsafe libvlc_media_player_t* mediaPlayer;

        int width;
        int height;

        public unsafe NativeMediaInfo(object player)
        {
            // Throws InvalidCastException if player is any other type.
            NativeVideoPlayer videoPlayer = (NativeVideoPlayer)player;
            // Copy the libvlc instance created by player
            libvlc = videoPlayer.libvlc; 
        }

        #region Public Methods
        public int Width
        { 
            set { width = value; } 
            get { return width; }
        }

        public int Height
        {
            set { height = value; }
            get { return height; }
        }
        #endregion

        #region IDisposable Interface

        protected virtual void Dispose(bool disposing)
        {

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
