using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Message to change the helper of the scene
    /// </summary>
    public class HelperChangedMessage : IMessage
    {
        /// <summary>
        /// The new helper
        /// </summary>
        public HelperType NewHelper;

        /// <summary>
        /// the different helpers
        /// </summary>
        public enum HelperType
        {
            /// <summary>
            /// Same members as UnitsChangedMessage.HelperType, but a separate type, so values must
            /// be mapped by name, not cast.
            /// </summary>
            Move,
            Rotate,
            Scale
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelperChangedMessage" /> class.
        /// </summary>
        /// <param name="helper">The helper.</param>
        public HelperChangedMessage(HelperType helper)
        {
            this.NewHelper = helper;
        }
    }
}
