/*
 * Message naming one of five line shapes, a flag for 2D or 3D, and an optional parent entity view
 * model.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateLineMessage : IMessage
    {
        public LineType Line;
        public EntityVM Parent;
        public bool Is3D;

        /// <summary>
        /// The shape parameter is named primitive but is stored in the Line field, and parent
        /// defaults to null.
        /// </summary>
        public CreateLineMessage(LineType primitive, bool is3D, EntityVM parent = null)
        {
            this.Line = primitive;
            this.Parent = parent;
            this.Is3D = is3D;
        }

        public enum LineType
        {
            Line,
            Bezier,
            Polygon,
            Rectangle,
            Arc
        }
    }
}
