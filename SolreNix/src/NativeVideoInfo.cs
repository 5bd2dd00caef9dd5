/*
 * Describes a file-based media item with a path and a duration. On disposal it releases the libvlc
 * media player inherited from the base class before the base cleanup runs.
 */
namespace SolreNix
{
    public class NativeVideoInfo : NativeMediaInfo
    {
        unsafe sbyte* path;
        long duration;

        #region Public Methods
        public long Duration
        {
            set {duration = value; }
            get { return duration; }
        }

        #endregion

        #region Private Methods

        unsafe protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Dispose Managed Resources
                    Module1.libvlc_media_player_release(mediaPlayer);
                }
                finally
                {
                    // Sits in finally so the base cleanup still runs if the native release throws.
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
