namespace WaveEngine.Common.Input
{
    /// <summary>
    /// State of a game pad. Fields, so an adapter can fill the nested button structs in place.
    /// </summary>
    public struct GamePadState
    {
        /// <summary>
        /// Whether the game pad is connected.
        /// </summary>
        public bool IsConnected;

        public GamePadButtons Buttons;

        public GamePadDPad DPad;

        public GamePadThumbSticks ThumbSticks;

        public GamePadTriggers Triggers;
    }
}
