/*
 * Message carrying a single engine color value, which the constructor stores in its public
 * BackgroundColor field.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Graphics;

namespace WaveEditor.Core.Messages
{
    public class BackgroundColorMessage : IMessage
    {
        public Color BackgroundColor;

        public BackgroundColorMessage(Color backgroundColor)
        {
            this.BackgroundColor = backgroundColor;
        }
    }
}
