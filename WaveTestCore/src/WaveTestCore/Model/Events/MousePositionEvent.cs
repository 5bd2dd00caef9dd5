#pragma warning disable 1591

using ScreenShot.Models;

namespace WaveTestCore.Model.Events
{
    /// <summary>    
    /// This class indicates the state of the mouse
    /// </summary>        
    public class MousePositionEvent: IInputEvent
    {
        /// <summary>
        /// Gets or sets X position in the screen
        /// </summary>        
        public int X { get; set; }
        
        /// <summary>
        /// Gets or sets Y position in the screen
        /// </summary>        
        public int Y { get; set; }
        
        /// <summary>
        /// Gets or sets wheel's value
        /// </summary>        
        public int Wheel { get; set; }
    }
}
