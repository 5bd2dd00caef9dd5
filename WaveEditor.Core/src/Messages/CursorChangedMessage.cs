using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de cambiar el cursor
    /// </summary>
    public class CursorChangedMessage : IMessage
    {
        /// <summary>
        /// The new cursor
        /// </summary>
        public Cursors NewCursor;

        // Cursor in the viewport
        public enum Cursors
        {
            /// <summary>
            /// These values name the cursor shapes for helper actions; receivers switch on them, so
            /// new entries need matching handling there.
            /// </summary>
            Move,
            Rotate,
            Scale,
            ScaleR,
            ScaleL,
            ScaleU,
            ScaleD,
            ScaleLUC,
            ScaleLDC,
            ScaleRUC,
            ScaleRDC,
            Pan,
            Target,
            Arrow
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CursorChangedMessage" /> class.
        /// </summary>
        /// <param name="newCursor">The new cursor.</param>
        public CursorChangedMessage(Cursors newCursor)
        {
            this.NewCursor = newCursor;
        }
    }
}
