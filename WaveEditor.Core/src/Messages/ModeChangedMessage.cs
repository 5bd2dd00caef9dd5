using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de cambiar el modo en la escena
    /// </summary>
    public class ModeChangedMessage : IMessage
    {
        /// <summary>
        /// The member names are stored in user preferences, so renaming one breaks files already
        /// saved.
        /// </summary>
        public enum Modes
        {
            /// <summary>
            /// The mode3d
            /// </summary>
            mode3D,

            /// <summary>
            /// The mode2d
            /// </summary>
            mode2D
        }

        /// <summary>
        /// The new mode
        /// </summary>
        public Modes NewMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModeChangedMessage" /> class.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public ModeChangedMessage(Modes mode)
        {
            this.NewMode = mode;
        }
    }
}
