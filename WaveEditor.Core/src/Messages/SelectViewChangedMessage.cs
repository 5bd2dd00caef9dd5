using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Mensaje de cambiar la vista de la cámara
    /// </summary>
    public class SelectViewChangedMessage : IMessage
    {
        /// <summary>
        /// The first group holds single axis and two-axis views, the next holds three-axis corner
        /// views, and Free means no fixed view.
        /// </summary>
        public enum CameraView
        {
            Top,
            Bottom,
            Left,
            Right,
            Front,
            Back,
            Front_Left,
            Front_Right,
            Front_Top,
            Front_Bottom,
            Back_Top,
            Back_Bottom,
            Back_Left,
            Back_Right,
            Top_Left,
            Top_Right,
            Bottom_Left,
            Bottom_Right,

            Front_Top_Left,
            Front_Top_Right,
            Front_Bottom_Left,
            Front_Bottom_Right,
            Back_Top_Left,
            Back_Top_Right,
            Back_Bottom_Left,
            Back_Bottom_Right,

            Free
        }
        /// <summary>
        /// The view
        /// </summary>
        public CameraView View;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectViewChangedMessage" /> class.
        /// </summary>
        /// <param name="view">The view.</param>
        public SelectViewChangedMessage(CameraView view)
        {
            this.View = view;
        }
    }
}
