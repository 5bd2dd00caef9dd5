namespace WaveEngine.Common.Input
{
    /// <summary>
    /// State of the mouse. The buttons are public <see cref="ButtonState"/> fields, so recorded
    /// input can set them by name.
    /// </summary>
    public struct MouseState
    {
        /// <summary>
        /// Whether a mouse is connected.
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// Horizontal position in screen pixels.
        /// </summary>
        public int X;

        /// <summary>
        /// Vertical position in screen pixels.
        /// </summary>
        public int Y;

        /// <summary>
        /// Scroll wheel value.
        /// </summary>
        public int Wheel;

        public ButtonState LeftButton;

        public ButtonState MiddleButton;

        public ButtonState RightButton;
    }
}
