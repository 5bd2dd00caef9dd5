using System;

namespace WaveEngine.Common.Input
{
    /// <summary>
    /// Platform input: reads the keyboard, mouse, game pad and touch panel once per frame.
    /// </summary>
    public interface IInput : IDisposable
    {
        /// <summary>
        /// Raised when the input devices change, so that the states are built again.
        /// </summary>
        event Action OnInputChanged;

        /// <summary>
        /// Gets the current keyboard state.
        /// </summary>
        /// <returns>The keyboard state.</returns>
        KeyboardState KeyboardGetState();

        /// <summary>
        /// Gets the current mouse state.
        /// </summary>
        /// <returns>The mouse state.</returns>
        MouseState MouseGetState();

        /// <summary>
        /// Gets the current state of a game pad.
        /// </summary>
        /// <param name="playerIndex">The player whose game pad is read.</param>
        /// <returns>The game pad state.</returns>
        GamePadState GamePadGetState(PlayerIndex playerIndex);

        /// <summary>
        /// Sets the vibration of a game pad.
        /// </summary>
        /// <param name="playerIndex">The player whose game pad vibrates.</param>
        /// <param name="leftMotor">The left motor speed, from 0 to 1.</param>
        /// <param name="leftTrigger">The left trigger motor speed, from 0 to 1.</param>
        /// <param name="rightMotor">The right motor speed, from 0 to 1.</param>
        /// <param name="rightTrigger">The right trigger motor speed, from 0 to 1.</param>
        /// <returns><c>true</c> if the vibration was set; otherwise, <c>false</c>.</returns>
        bool SetGamePadGetVibration(PlayerIndex playerIndex, float leftMotor, float leftTrigger, float rightMotor, float rightTrigger);

        /// <summary>
        /// Brings the touch panel state up to date, in place.
        /// </summary>
        /// <param name="state">The touch panel state.</param>
        void TouchPanelGetState(ref TouchPanelState state);
    }
}
