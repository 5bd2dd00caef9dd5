#pragma warning disable 1591

using ScreenShot.Models;

namespace WaveTestCore.Model.Events
{
    /// <summary>
    /// One button transition; Type holds a MouseKey name and State holds a ButtonState name, both
    /// as strings so they survive JSON.
    /// </summary>
    public class MouseEvent : IInputEvent
    {
        /// <summary>
        /// Gets or sets the mouse event type
        /// </summary>        
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the status
        /// </summary>        
        public string State { get; set; }
    }
}
