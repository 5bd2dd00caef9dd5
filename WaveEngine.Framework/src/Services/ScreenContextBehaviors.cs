using System;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// What a screen context does while another context is on top of it.
    /// </summary>
    [Flags]
    public enum ScreenContextBehaviors
    {
        /// <summary>
        /// Neither updated nor drawn in the background.
        /// </summary>
        None = 0,

        /// <summary>
        /// Drawn while in the background.
        /// </summary>
        DrawInBackground = 1,

        /// <summary>
        /// Updated while in the background.
        /// </summary>
        UpdateInBackground = 2,
    }
}
