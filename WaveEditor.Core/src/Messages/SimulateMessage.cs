using System;
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de acción en la simulación (play, stop, etc.)
    /// </summary>
    public class SimulateMessage : IMessage
    {
        /// <summary>
        /// Action of the simulation
        /// </summary>
        public enum ActionType
        {
            /// <summary>
            /// Order of values does not set any allowed transition; the receiver decides which
            /// actions are valid in each state.
            /// </summary>
            Play,
            Stop,
            Pause,
            Resume,
            Step
        }

        /// <summary>
        /// The action
        /// </summary>
        public ActionType Action;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulateMessage" /> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public SimulateMessage(ActionType action)
        {
            this.Action = action;
        }
    }
}
