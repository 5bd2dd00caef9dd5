using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Message to change the minimum units of the helper
    /// </summary>
    public class UnitsChangedMessage : IMessage
    {
        /// <summary>
        /// the different helpers
        /// </summary>
        public enum HelperType
        {
            /// <summary>
            /// Same names as HelperChangedMessage.HelperType, but a distinct enum type.
            /// </summary>
            Move,
            Rotate,
            Scale
        }

        /// <summary>
        /// The helper.
        /// </summary>
        public HelperType Helper;

        /// <summary>
        /// The minimum units.
        /// </summary>
        public float MinimumUnits;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitsChangedMessage" /> class.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="minimumUnits">The minimum units.</param>
        public UnitsChangedMessage(HelperType helper, float minimumUnits)
        {
            this.Helper = helper;
            this.MinimumUnits = minimumUnits;
        }
    }
}
